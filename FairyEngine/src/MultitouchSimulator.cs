using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace FairyEngine
{
    /// <summary>
    /// Mobile platforms touchpad simulator.
    /// </summary>
    public class MultitouchSimulator : DrawableGameComponent, IMultitouchSimulator
    {
        /// <summary>
        /// Holds a single simulated second finger, so the simulator can produce at most two-finger
        /// gestures.
        /// </summary>
        private SpriteBatch spriteBatch;
        private Texture2D blobTexture;
        private Vector2 blob;
        private string blobAsset;
        private bool isBlobDown;

        /// <summary>
        /// Use to toggle blob drawing.
        /// </summary>
        public bool DrawBlobs = true;
        /// <summary>
        /// Available gestures.
        /// </summary>
        private GestureType enabledGestures;
        /// <summary>
        /// Property to set enabled gestures.
        /// </summary>
        public GestureType EnabledGestures { get { return enabledGestures; } set { enabledGestures = value; InitializeGestures(); } }

        /// <summary>
        /// Simulated gestures.
        /// </summary>
        private Queue<GestureSample> simulatedGestures;
        /// <summary>
        /// Is there a gesture available?
        /// </summary>
        public bool IsGestureAvailable { get { return simulatedGestures.Count > 0; } }


        /// <summary>
        /// Create the multitouch simulator.
        /// </summary>
        /// <param name="game">The parent game.</param>
        /// <param name="blobAsset">The asset name of the blob texture.</param>
        /// <param name="enabledGestures">Wanted gesture series.</param>
        public MultitouchSimulator(Game game, string blobAsset, GestureType enabledGestures)
            : base(game)
        {
            this.blobAsset = blobAsset;
            this.enabledGestures = enabledGestures;
        }


        /// <summary>
        /// Initialize the multitouch simulator.
        /// </summary>
        public override void Initialize()
        {
            blob = new Vector2();
            InitializeGestures();
            base.Initialize();
        }


        /// <summary>
        /// Initialize the simulated gesture series.
        /// </summary>
        private void InitializeGestures()
        {
            // Gestures are only ever added to the panel, never removed, so turning a gesture off
            // here does not disable it on the panel.
            simulatedGestures = new Queue<GestureSample>();

            //add the gestures that the game uses to the TouchPanel EnabledGestures
            if (isGestureEnabled(GestureType.Pinch))
            {
                // Pinch is simulated from a one-finger drag, so the panel must report FreeDrag,
                // and DragComplete for PinchComplete.
                TouchPanel.EnabledGestures |= GestureType.FreeDrag;
                if (isGestureEnabled(GestureType.PinchComplete))
                    TouchPanel.EnabledGestures |= GestureType.DragComplete;
            }
            // Tap is always needed because tapping with N held places and removes the blob.
            TouchPanel.EnabledGestures |= GestureType.Tap;
        }


        /// <summary>
        /// Load content.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            blobTexture = Game.Content.Load<Texture2D>(blobAsset);
            base.LoadContent();
        }


        /// <summary>
        /// Update the touchpad simulator.
        /// </summary>
        /// <param name="gameTime">Game time.</param>
        public override void Update(GameTime gameTime)
        {
            // With no gestures enabled, the panel queue is not drained here.
            if (enabledGestures == GestureType.None)
                return;

            while (TouchPanel.IsGestureAvailable)
            {
                //Read the next gesture from the touch panel.
                GestureSample gs = TouchPanel.ReadGesture();

                switch (gs.GestureType)
                {
                    case GestureType.Tap:
                        //Place or remove the blob on tap while the N key is held.
                        if (Keyboard.GetState().IsKeyDown(Keys.N))
                        {
                            // Half the texture diagonal is the hit radius; for a 64x64 texture, a
                            // tap within about 45 pixels of the blob removes it.
                            if (isBlobDown && Vector2.Distance(blob, gs.Position) <
                                Vector2.Distance(new Vector2(blobTexture.Bounds.Left, blobTexture.Bounds.Top),
                                                 new Vector2(blobTexture.Bounds.Center.X, blobTexture.Bounds.Center.Y)))
                            {
                                isBlobDown = false;
                                break;
                            }

                            blob = gs.Position;
                            isBlobDown = true;
                            break;
                        }
                        // A tap without N held is passed through like any other gesture.
                        goto default;

                    case GestureType.DragComplete:
                    case GestureType.PinchComplete:
                    case GestureType.FreeDrag:
                        //Generate pinch gesture when a blob is present on the screen.
                        if (isBlobDown == true)
                        {
                            // The drag position becomes the first finger and the blob the fixed
                            // second finger, whose delta is zero. The drag's end ends the pinch.
                            GestureType pinch = gs.GestureType == GestureType.DragComplete ? GestureType.PinchComplete : GestureType.Pinch;
                            simulatedGestures.Enqueue(new GestureSample(pinch, gs.Timestamp, gs.Position, blob, gs.Delta, Vector2.Zero));
                            break;
                        }
                        goto default;

                    case GestureType.Pinch:
                        //Generate pinch complete gesture when a blob is present on the screen.
                        if (isBlobDown == true)
                        {
                            // The sample is marked PinchComplete while keeping the pinch's two
                            // positions and deltas.
                            simulatedGestures.Enqueue(new GestureSample(GestureType.PinchComplete, gs.Timestamp, gs.Position, gs.Position2, gs.Delta, gs.Delta2));
                            break;
                        }
                        goto default;

                    case GestureType.DoubleTap:
                        // Double taps are dropped while the blob is down.
                        if (isBlobDown == true)
                            break;
                        goto default;

                    default:
                        // Gestures the game did not ask for are discarded here even though the
                        // panel reported them.
                        if (isGestureEnabled(gs.GestureType))
                            simulatedGestures.Enqueue(gs);
                        break;

                }//switch (gs.GestureType)
            }//while (TouchPanel.IsGestureAvailable)

            base.Update(gameTime);
        }


        /// <summary>
        /// Draw the blob(s).
        /// </summary>
        /// <param name="gameTime">Game time.</param>
        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();

            if (DrawBlobs)
            {
                // The blob and every live touch are drawn centred on their positions.
                if (isBlobDown == true)
                    spriteBatch.Draw(blobTexture,
                        new Vector2(
                            blob.X - blobTexture.Width / 2, blob.Y - blobTexture.Height / 2),
                            Color.White);

                foreach (TouchLocation loc in TouchPanel.GetState())
                    spriteBatch.Draw(blobTexture,
                        new Vector2(
                            loc.Position.X - blobTexture.Width / 2, loc.Position.Y - blobTexture.Height / 2),
                            Color.White);
            }

            spriteBatch.End();
            base.Draw(gameTime);
        }
        
        
        /// <summary>
        /// Return a simulated gesture.
        /// </summary>
        /// <returns>The simulated gesture.</returns>
        public GestureSample ReadGesture()
        {
            // Throws when the queue is empty, so callers must check IsGestureAvailable first.
            return simulatedGestures.Dequeue();
        }
        
        
        /// <summary>
        /// Test if a gesture is enabled.
        /// </summary>
        /// <param name="gestureType">The gesture to test.</param>
        /// <returns>Result of the gesture test.</returns>
        private bool isGestureEnabled(GestureType gestureType)
        {
            // True only when every flag in gestureType is enabled; with None it is always true.
            return (enabledGestures & gestureType) == gestureType;
        }
    }
}
