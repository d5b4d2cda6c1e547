using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace FairyEngine
{
    /// <summary>
    /// Base class for all game screens. Derived screen classes need to be registered at the <see cref="GameScreenManager" />.
    /// </summary>
    public abstract class GameScreen
    {
        /// <summary>
        /// A shared content manager for all derived classes.
        /// </summary>
        protected ContentManager contentMgr;

        /// <summary>
        /// A shared flat coloring effect for all derived classes.
        /// </summary>
        protected Effect debugEffect;

        /// <summary>
        /// An orthographic transform mapping the unit square onto the screen.
        /// </summary>
        protected static Matrix ortho = Matrix.CreateOrthographicOffCenter(0, 1, 0, 1, -1, 1);

        /// <summary>
        /// The Vector vertices of the safe area rectangle.
        /// </summary>
        protected static VertexPositionColor[] safeArea = new[]
            {
                new VertexPositionColor(new Vector3(0.1f, 0.9f, 0), Color.Red),
                new VertexPositionColor(new Vector3(0.1f, 0.1f, 0), Color.Red),
                new VertexPositionColor(new Vector3(0.9f, 0.1f, 0), Color.Red),
                new VertexPositionColor(new Vector3(0.9f, 0.9f, 0), Color.Red),
                new VertexPositionColor(new Vector3(0.1f, 0.9f, 0), Color.Red)
            };

        /// <summary>
        /// The F1 key was been pressed flag.
        /// </summary>
        protected bool f1KeyPressed;

        /// <summary>
        /// Initializes the <see cref="GameScreen" /> class.
        /// </summary>
        static GameScreen()
        {
        }

        /// <summary>
        /// Allows the game screen to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-screen-specific content.
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Loads graphical content for this screen. This method can be used for loading all content that 
        /// might need to be unloaded if the game transitions away from this screen.
        /// </summary>
        /// <param name="contentMgr">The content manager.</param>
        public virtual void LoadContent(ContentManager contentMgr)
        {
            this.contentMgr = contentMgr;
            // Must run before Draw, because DrawSafeArea uses this effect.
            debugEffect = Renderer.Instance.GetEffect("FixedColor");
        }

        /// <summary>
        /// Allows the game screen to run logic such as updating the transition position.
        /// Unlike HandleInput, this method is called regardless of whether the screen
        /// is active, hidden, or in the middle of a transition.
        /// </summary>
        /// <param name="deltaTime">Time since last update in seconds.</param>
        /// <param name="kbState">State of the keyboard.</param>
        /// <param name="padState">State of the gamepad.</param>
        /// <param name="touchState">State of the touch array.</param>
        public virtual void Update(float deltaTime, KeyboardState kbState, GamePadState padState, TouchCollection touchState)
        {
            bool debug = Renderer.Instance.DebugHelp;
            // Toggles the debug overlay once per F1 press, not on every frame the key is held.
            InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.F1), ref f1KeyPressed, ref debug);
            Renderer.Instance.DebugHelp = debug;
        }

        /// <summary>
        /// Called when the screen should draw itself.
        /// </summary>
        public virtual void Draw()
        {
            if (Renderer.Instance.DebugHelp)
            {
                DrawSafeArea();
            }
        }

        /// <summary>
        /// Draws the rectangle of the TV safe area.
        /// </summary>
        private void DrawSafeArea()
        {
            // The depth test is turned off so the overlay draws over the scene; the setting is not
            // restored afterwards.
            Renderer.Instance.EnableDepthBuffer(false);
            debugEffect.Parameters["WorldViewProj"].SetValue(ortho);
            // Opaque red: (1, 0, 0, 1).
            debugEffect.Parameters["DiffuseColor"].SetValue(Vector4.UnitW + Vector4.UnitX);
            Renderer.Instance.DrawUserPrimitives(PrimitiveType.LineStrip, safeArea, 4, debugEffect);
        }

        /// <summary>
        /// Saves additional screen properties.
        /// </summary>
        /// <param name="writer">The XML writer to write to.</param>
        public virtual void SaveState(XmlWriter writer)
        {
        }

        /// <summary>
        /// Loads additional screen properties.
        /// </summary>
        /// <param name="xmlNode">The XNode XML node to read from.</param>
        public virtual void LoadState(XElement xmlNode)
        {
        }

        /// <summary>
        /// Switches to the next game screen. This depends on the current state, usually on achieving
        /// a goal or leaving screen in order to go 'back'.
        /// </summary>
        /// <returns>The next screen to show; <c>null</c> for remaining on current screen.</returns>
        public virtual IGameScreen GoToNextScreen()
        {
            return null;
        }

        /// <summary>
        /// Switches to the next game screen.
        /// </summary>
        /// <param name="nextScreen">The requested next screen.</param>
        /// <returns>The next screen to show; <c>null</c> for remaining on current screen.</returns>
        public virtual IGameScreen GoToNextScreen(string nextScreen)
        {
            return null;
        }

        /// <summary>
        /// Gets the name of the screen, this one is to switch to in case of a back transition.
        /// </summary>
        public virtual string ParentName
        {
            get
            {
                return null;
            }
        }
    }
}
