using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using FairyEngine;
using EasyStorage;

namespace PuzzleMaster
{
    /// <summary>
    /// Puzzle screen class
    /// </summary>
    public class PuzzleScreen : GameScreen, IGameScreen
    {
        #region Constantes

        #region Boad Zoom and Pan, Camera

        /// <summary>
        /// Maximum zoom in limit with the camera
        /// </summary>
        private const float zoomInLimit = 1.1f;
        
        #endregion

        #region Browser Flick

        /// <summary>
        /// Note that this is the time the player must wait between two
        /// flicks to have a flick considered as intended
        /// </summary>
        private const double flickTime = 0.25;

        #endregion

        #region On-Screen Buttons
        
        /// <summary>
        /// How fast the buttons disappear to give more screen space for the puzzle
        /// </summary>
        private const float iconsAlphaSpeed = 4f;

        #endregion

        #endregion

        #region Fields

        #region Browser

        private PieceBrowser leftBrowser;
        private double timeSinceLastTouchInBrowser = 0;

        #endregion

        #region Puzzle Photo, Background and Size String

        private string photoFile;
        private bool horizontalPhoto;

        private Texture2D photo;
        private Texture2D white;
        private Rectangle backgroundRect;

        /// <summary>
        /// This is the index of the pieces selection chosen in the page photo-size
        /// Original real size followed by smallest to largest selections
        /// </summary>
        private int piecesSelection;

        #endregion

        #region Board and Panning/Zoom

        private int pieceSize = 256;
        private float zoomOutLimit = 7.8f;
        private float boardZoom;
        private Vector2 panningLimit;
        private Board board;

        #endregion

        #region Rendering

        private SpriteBatch spriteBatch;
        
        private Effect linesEffect;
        private Vector3 linesColor;
        private Vector3 selectionColor;
        private Vector3 misplacedColor;
        private float selColorPhase;

        private Matrix projection;

        private Vector3 cameraPosition;
        private Vector3 targetCameraPosition;

        private Box board3d;
        private Box board3dMirrorU;
        private Box board3dMirrorV;
        private Box board3dMirrorUV;
        private Texture2D alphapiece;
        private Texture2D[] boardChecker;
        private Texture2D[] boardCheckerVertical;
        private Texture2D redBackground;
        private Texture2D blackBorder;

        private DualTextureEffect boardEffect;
        private BasicEffect board3dEffect;
        private Vector3 board3dColor;

        private bool wireframe;
        private bool wKeyPressed;

        #endregion

        #region Keyboard and Gamepad

        private bool spacePressed;

        private bool leftCtrlPressed;
        private bool rightCtrlPressed;
        private bool num0Pressed;
        private bool numDecimalPressed;
        private bool upKeyPressed;
        private bool downKeyPressed;

        private bool enterKeyPressed;
        private bool startPressed;
        private bool photoToggle;

        #endregion

        #region Mouse

        private MouseState oldMouseState;
        private Vector2 oldMousePosition;

        #region Hold

        /// <summary>
        /// Indicates if a hold event can happen (after if currently happening)
        /// </summary>
        private bool holdInProgress = false;

        /// <summary>
        /// Count the amount of elapsed time while the mouse is hold down
        /// </summary>
        private float holdTime = 0;

        #endregion

        #region Double-click

        /// <summary>
        /// This pertains to the frozen icons that appear when the player scrolls
        /// This behaviour is linked to double-click
        /// </summary>
        private float timeSinceLastClick;
        /// <summary>
        /// Flag used to trigger the icons frozen display behaviour
        /// </summary>
        private bool doubleClick;

        #endregion

        #region Drag

        private bool dragInProgress;
        private Vector2 dragPosition;

        #endregion

        #endregion

        #region Result

        private bool finished;
        /// <summary>
        /// Counts the time from the finishing of the puzzle
        /// Used to delay display of the results after the reorganization of the pieces at the beginning
        /// </summary>
        private float finishedSince;
        private SpriteFont font;
        private SpriteFont timeFont;
        private Color successBkgdColor;
        private TimeSpan completionTime = TimeSpan.Zero;
        /// <summary>
        /// This string is actually going to be displayed once the game is finished, it does not change afterwards
        /// (contrary to completionTime that goes on in case of continuing changing the pieces)
        /// </summary>
        private string finalTime;
        /// <summary>
        /// The text displayed when the player is done
        /// </summary>
        private Texture2D completedText;
        private Rectangle successRect;
        private float checkerAlpha = 1f;

        private List<BestTime> bestTimes = new List<BestTime>(10);
        /// <summary>
        /// Whether or not the player achieved a best time for the current category
        /// </summary>
        private bool personalBest = false;
        private Color newPbColor;
        /// <summary>
        /// Since the newPbColor is using alpha which is updated in a sine function, we
        /// need the angle to know where in the wave we are
        /// </summary>
        private float pbColorAngle = 0.0f;
        
        /// <summary>
        /// Color used for the result text
        /// </summary>
        private Color textColor;

        #endregion

        #region On-Screen Buttons and Background

        private Texture2D showChecker;
        private Texture2D centerBoard;
        private Texture2D scrollBoard;
        private Texture2D showMenu;
        private Texture2D mainMenu;
        /// <summary>
        /// This is used to draw the background characteristic to the puzzle game
        /// </summary>
        private Color backgroundColor = new Color(1f, 1f, 1f, 0.25f);

        private Rectangle showCheckerRect;
        private Rectangle centerBoardRect;
        private Rectangle scrollBoardRect;
        private Rectangle showMenuRect;
        private Rectangle mainMenuRect;
        private bool horizontalIcons;

        private Color iconsColor;
        private float iconsAlpha = 1f;

        private bool lastClickWasOnIcon = false;

        #endregion

        #region In-Game Menu

        /// <summary>
        /// This is the set of parameters for the in-game menu
        /// </summary>
        private object[] inGameMenuParams;

        private bool playingSavedGame = false;

        #endregion

        #region Screenshot

        private bool takingScreenshot = false;
        /// <summary>
        /// These two rectangles are actually used to manually resize
        /// the screenshot's rendertarget.
        /// </summary>
        private Rectangle screenshotSourceRect, screenshotDestRect;

        #endregion

        #region Helps
        
        private int showMisplacedUses = 0;
        private int sortBordersUses = 0;
        private int reorientateUses = 0;
        private int showShapesUses = 0;

        #endregion

        #region Sound
        
        private SoundEffect successJingle;
        private SoundEffect tapSound;
        private bool jinglePlayed;

#endregion

        private Texture2D finger;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PuzzleScreen"/> class.
        /// </summary>
        public PuzzleScreen() { }

        #endregion

        #region Public Methods

        #region IGameScreen Members

        /// <summary>
        /// Gets the name of the screen
        /// </summary>
        /// <value></value>
        public string Name
        {
            get { return "PuzzleScreen"; }
        }

        /// <summary>
        /// Called when the screen becomes active
        /// </summary>
        /// <param name="args">The args.</param>
        public void Select(object[] args)
        {
            MultitouchHelpers.Instance.EnabledGestures = GestureType.Tap |
                GestureType.DoubleTap | GestureType.Hold | GestureType.Flick |
                GestureType.DragComplete | GestureType.FreeDrag | GestureType.Pinch;
            /// Prevent all keys from being accepted at the beginning until released
            spacePressed = true;
            // Every key flag starts as pressed so a key still held from the previous screen does
            // not fire until it is released and pressed again.
            leftCtrlPressed = rightCtrlPressed = true;
            num0Pressed = numDecimalPressed = true;
            upKeyPressed = downKeyPressed = true;
            enterKeyPressed = startPressed = true;
            
            if (args != null)
            {
                if (args.Length == 2)
                {
                    // Used when called from PhotoSizeScreen
                    string photoFile = args[0] as string;
                    // args[1] must be a boxed int or the cast throws. Selection 0 gives 256-pixel
                    // pieces, 1 gives 128, 2 gives 85, 3 gives 64 (integer division of 256 by
                    // selection + 1).
                    piecesSelection = (int)args[1];
                    // The "thumbnails/" prefix is stripped so the full-size photo is loaded rather
                    // than the thumbnail path passed in. A null args[0] throws here.
                    ChangePhotoAndPieceSize(photoFile.Replace("thumbnails/",
                        ""), 256 / (piecesSelection + 1));
                    Reset();
                    playingSavedGame = false;
                }
                if (args.Length <= 1)
                {
                    // Only one argument, true indicates loading the saved game,
                    // null indicates start a new game with the last chosen photo and size
                    bool savedGame = args.Length == 1;
                    // With no argument the tombstone file written by SaveState is read back, so
                    // the game resumes after the application was suspended.
                    string photoFile = savedGame ? args[0] as string : "tombstone.puzzle.xml";
                    // Reset must run before LoadGame: ReadXml overwrites the hint counters and
                    // completion time that Reset would otherwise zero.
                    Reset(); // Set to initial conditions before loading the puzzle
                    LoadGame(photoFile);  // Reads all the information from a file
                    // InitAfterLoad needs photoFile, pieceSize and cameraPosition from the XML,
                    // and it uses board, which only exists if the file held a "board" element.
                    InitAfterLoad(); // Initializes object according to what was read from the XML file
                    if (savedGame)
                    {
                        playingSavedGame = true;
                    }
                }
            }
            /// This completes the sequence every time a new game is started
            LoadExtraContent();
        }

        /// <summary>
        /// This delivers content that can't be loaded in the LoadContent method.
        /// This is because this method is only called once but this screen
        /// can be loaded multiple times.
        /// </summary>
        private void LoadExtraContent()
        {
            // Load sounds
            successJingle = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/happy_jingle");
            tapSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/short_tap");

            // Load background images for when an edge piece is snapped at the
            // border, indicating that this edge is now correctly in place this is an indication
            // to the user
            redBackground = Renderer.Instance.LoadTexture(contentMgr, horizontalPhoto ?
                "textures/redbackground" : "textures/redbackgroundv", ".jpg");
            // A special image indicating "sorted border"
            blackBorder = Renderer.Instance.LoadTexture(contentMgr, "textures/menuborder", ".png");
        }

        /// <summary>
        /// This resets all the values in the class.
        /// This is meant to be called before any loading procedures.
        /// </summary>
        private void Reset()
        {
            photoToggle = true;
            takingScreenshot = false;
            holdInProgress = false;
            dragInProgress = false;
            finished = false;
            finishedSince = 0;
            jinglePlayed = false;
            personalBest = false;
            
            completionTime = TimeSpan.Zero;
            finalTime = "";
            
            iconsAlpha = 1f;
            checkerAlpha = 1f;
            
            lastClickWasOnIcon = false;
            doubleClick = false;
            timeSinceLastClick = 0;

            showMisplacedUses = sortBordersUses = reorientateUses = showShapesUses = 0;
        }

        /// <summary>
        /// Called when the screen is removed
        /// </summary>
        public void Unselect() { }

        /// <summary>
        /// Called when the game's components need to be initialized
        /// Allows the game to perform any initialization it needs to before starting
        /// to run. This is where it can query for any required services and load any
        /// non-graphic related content
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            projection = Matrix.CreatePerspective(0.577f * Renderer.Instance.DeviceWidth / Renderer.Instance.DeviceHeight * 2,
                1.154f, 1, 1000f);
            photoToggle = true;
        }

        /// <summary>
        /// Called when graphics resources need to be loaded
        /// </summary>
        /// <param name="contentMgr">The content manager.</param>
        public override void LoadContent(ContentManager contentMgr)
        {
            base.LoadContent(contentMgr);

            // Create SpriteBatch object
            spriteBatch = Renderer.Instance.CreateSpriteBatch();

            // Black, partially transparent
            successBkgdColor = new Color(0.2f, 0.2f, 0.2f, 0.75f);

            // Load font object
            font = Renderer.Instance.LoadFont(contentMgr,
                "fonts/wascoSansBold48");
            timeFont = Renderer.Instance.LoadFont(contentMgr,
                "fonts/wascoSansBold20");

            // Border image for the puzzle outline
            white = Renderer.Instance.LoadTexture(contentMgr, "textures/white");
            Renderer.Instance.LoadTexture(contentMgr, "textures/approved");
            Renderer.Instance.LoadTexture(contentMgr, "textures/refused");

            backgroundRect = new Rectangle(0, 0, Renderer.Instance.DeviceWidth, Renderer.Instance.DeviceHeight);


            // Load images
            alphapiece = Renderer.Instance.LoadTexture(contentMgr, "textures/alphapiece");
            boardChecker = new Texture2D[5];

            boardChecker[0] = Renderer.Instance.LoadTexture(contentMgr, "textures/boardchecker4x3");
            boardChecker[1] = Renderer.Instance.LoadTexture(contentMgr, "textures/boardchecker8x6");
            boardChecker[2] = Renderer.Instance.LoadTexture(contentMgr, "textures/boardchecker12x9");
            boardChecker[3] = Renderer.Instance.LoadTexture(contentMgr, "textures/boardchecker16x12");
            boardChecker[4] = Renderer.Instance.LoadTexture(contentMgr, "textures/boardchecker20x15");
            boardCheckerVertical = new Texture2D[5];
            boardCheckerVertical[0] = Renderer.Instance.LoadTexture(contentMgr, "textures/boardchecker3x4");
            boardCheckerVertical[1] = Renderer.Instance.LoadTexture(contentMgr, "textures/boardchecker6x8");
            boardCheckerVertical[2] = Renderer.Instance.LoadTexture(contentMgr, "textures/boardchecker9x12");
            boardCheckerVertical[3] = Renderer.Instance.LoadTexture(contentMgr, "textures/boardchecker12x16");
            boardCheckerVertical[4] = Renderer.Instance.LoadTexture(contentMgr, "textures/boardchecker15x20");
            
            showChecker = Renderer.Instance.LoadTexture(contentMgr, "textures/showchecker");
            centerBoard = Renderer.Instance.LoadTexture(contentMgr, "textures/centerboard");
            scrollBoard = Renderer.Instance.LoadTexture(contentMgr, "textures/scrollboard");
            showMenu = Renderer.Instance.LoadTexture(contentMgr, "textures/showmenu");
            mainMenu = Renderer.Instance.LoadTexture(contentMgr, "textures/mainmenu");

            iconsColor = new Color(1f, 1f, 1f, 1f);

            int iconSize = (int)(Renderer.Instance.DeviceWidth * 0.1f);
            int iconAlignX = (int)(Renderer.Instance.DeviceWidth * 0.9f);
            showCheckerRect = new Rectangle(iconAlignX, 0, iconSize, iconSize);
            centerBoardRect = new Rectangle(iconAlignX, iconSize, iconSize, iconSize);
            scrollBoardRect = new Rectangle(iconAlignX, iconSize * 2, iconSize, iconSize);
            showMenuRect = new Rectangle(iconAlignX, Renderer.Instance.DeviceHeight - iconSize, iconSize, iconSize);
            mainMenuRect = ButtonHelper.IconRect(0);

            linesEffect = Renderer.Instance.GetEffect("FixedColor");
            linesColor = new Vector3(1f, 0.78431374f, 0.78431374f);
            selectionColor = new Vector3(0f, 1f, 0f);
            misplacedColor = new Vector3(1f, 0f, 0f);

            boardEffect = Renderer.Instance.CreateDualTextureEffect("DualTextureNoLight");
            boardEffect.VertexColorEnabled = false;
            boardEffect.Texture = photo;
            boardEffect.Texture2 = alphapiece;
            boardEffect.Alpha = 1f;
            boardEffect.DiffuseColor = new Vector3(.5f, .5f, .5f);

            board3dColor = new Vector3(1f, 1f, 1f);
            board3dEffect = Renderer.Instance.CreateBasicEffect("Board3dEffect");
            board3dEffect.Alpha = 1f;
            board3dEffect.DiffuseColor = board3dColor;
            board3dEffect.LightingEnabled = false;
            board3dEffect.TextureEnabled = true;
            board3dEffect.VertexColorEnabled = false;
            board3dEffect.Texture = photo;

            /// Prepare array of args for in game menu
            inGameMenuParams = new object[] { null, this, null };

            /// Screenshot rectangles
            screenshotSourceRect = new Rectangle();
            screenshotDestRect = new Rectangle();

            /// Social
            //
            completedText = Renderer.Instance.LoadTexture(contentMgr,
                "textures/completed", ".png");
            successRect = new Rectangle();
            newPbColor = new Color(0, 0, 0);
            textColor = new Color(0, 0, 0);
            /// Finger feedback
            finger = Renderer.Instance.LoadTexture(contentMgr, "textures/blob");
        }

        /// <summary>
        /// Allows the game component to update itself
        /// </summary>
        /// <param name="deltaTime">The time elapsed since the last call to Update</param>
        /// <param name="kbState">State of the keyboard.</param>
        /// <param name="padState">State of the pad.</param>
        /// <param name="touches">The touches.</param>
        public override void Update(float deltaTime, KeyboardState kbState,
                        GamePadState padState, TouchCollection touches)
        {
            base.Update(deltaTime, kbState, padState, touches);
            timeSinceLastTouchInBrowser += deltaTime;
            
            /// Wireframe
            //
            InputHelpers.NoRepeatToggle(padState.DPad.Down == ButtonState.Pressed 
                || kbState.IsKeyDown(Keys.W), ref wKeyPressed, ref wireframe);

            #region During puzzle

            if (!finished)
            {

                /// Keep track of elapsed time
                //
                completionTime = completionTime.Add(TimeSpan.FromSeconds(deltaTime));
                
                /// Zooming
                //
                if (kbState.IsKeyDown(Keys.PageUp) ||
                    padState.Triggers.Left > 0.5f)
                {
                    Zoom(2f * deltaTime); // Zoom in
                }
                if (kbState.IsKeyDown(Keys.PageDown) ||
                    padState.Triggers.Right > 0.5f)
                {
                    Zoom(-2f * deltaTime); // Zoom out
                }

                /// Panning
                //
                if (kbState.IsKeyDown(Keys.NumPad4) || padState.ThumbSticks.Right.X
                    < -0.5f) Panning(2f * deltaTime, 0f);
                if (kbState.IsKeyDown(Keys.NumPad6) || padState.ThumbSticks.Right.X
                    > 0.5f) Panning(-2f * deltaTime, 0f);
                if (kbState.IsKeyDown(Keys.NumPad2) || padState.ThumbSticks.Right.Y
                    < -0.5f) Panning(0f, 2f * deltaTime);
                if (kbState.IsKeyDown(Keys.NumPad8) || padState.ThumbSticks.Right.Y
                    > 0.5f) Panning(0f, -2f * deltaTime);
                if (kbState.IsKeyDown(Keys.NumPad5) || padState.Buttons.RightStick == ButtonState.Pressed)
                    CenterBoard();

                /// The toggled value of the keys below is not used
                bool toggle = false;

                /// Supporting input from keyboard, or singlehanded navigation
                //
                /// Unfortunately we cannot detect both pressed at once or multiple pressed at once
                //
                bool left = kbState.IsKeyDown(Keys.LeftControl) ||
                    padState.Buttons.LeftShoulder == ButtonState.Pressed;
                if (InputHelpers.NoRepeatToggle(left, ref leftCtrlPressed, ref toggle))
                {
                    /// equivalent to JUST a double tap
                    Vector2 position = leftBrowser.Side == PieceBrowser.DrawSide.Left ? Vector2.Zero :
                        Vector2.UnitX * (Renderer.Instance.DeviceWidth - 1);
                    leftBrowser.TouchToFlick(position);
                    leftBrowser.TouchToOpen(position);
                    leftBrowser.Flick(-1000f * Vector2.UnitX);
                }
                bool right = kbState.IsKeyDown(Keys.RightControl) ||
                    padState.Buttons.RightShoulder == ButtonState.Pressed;
                if (InputHelpers.NoRepeatToggle(right, ref rightCtrlPressed, ref toggle))
                {
                    /// equivalent to JUST a double tap
                    Vector2 position = leftBrowser.Side == PieceBrowser.DrawSide.Left ? Vector2.Zero :
                        Vector2.UnitX * (Renderer.Instance.DeviceWidth - 1);
                    leftBrowser.TouchToFlick(position);
                    leftBrowser.TouchToOpen(position);
                    leftBrowser.Flick(1000f * Vector2.UnitX);
                }
                bool rotate1 = kbState.IsKeyDown(Keys.NumPad0) ||
                    padState.Buttons.X == ButtonState.Pressed;
                if (InputHelpers.NoRepeatToggle(rotate1, ref num0Pressed, ref toggle))
                {
                    leftBrowser.RotatePiece(1);
                    board.RotatePiece(1);
                }
                bool rotate2 = kbState.IsKeyDown(Keys.Decimal) ||
                    padState.Buttons.Y == ButtonState.Pressed;
                if (InputHelpers.NoRepeatToggle(rotate2, ref numDecimalPressed, ref toggle))
                {
                    leftBrowser.RotatePiece(-1);
                    board.RotatePiece(-1);
                }
                bool up = kbState.IsKeyDown(Keys.Up) ||
                    padState.ThumbSticks.Left.Y > 0.5f;
                if (InputHelpers.NoRepeatToggle(up, ref upKeyPressed, ref toggle))
                {
                    /// equivalent to open that is immediately closed and reopened
                    Vector2 position = leftBrowser.Side == PieceBrowser.DrawSide.Left ? Vector2.Zero :
                        Vector2.UnitX * (Renderer.Instance.DeviceWidth - 1);
                    leftBrowser.TouchToFlick(position);
                    leftBrowser.TouchToOpen(position);
                    leftBrowser.Flick(1000f * Vector2.UnitY);
                }
                if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Down) ||
                    padState.ThumbSticks.Left.Y < -0.5f,
                    ref downKeyPressed, ref toggle))
                {
                    /// equivalent to open that is immediately closed and reopened
                    Vector2 position = leftBrowser.Side == PieceBrowser.DrawSide.Left ? Vector2.Zero :
                        Vector2.UnitX * (Renderer.Instance.DeviceWidth - 1);
                    leftBrowser.TouchToFlick(position);
                    leftBrowser.TouchToOpen(position);
                    leftBrowser.Flick(-1000f * Vector2.UnitY);
                }
                InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Space) ||
                    padState.Buttons.A == ButtonState.Pressed, ref spacePressed, ref toggle);
                InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Enter), ref enterKeyPressed, ref photoToggle);
                // Pad Start opens the in-game menu, as a click on its icon does.
                if (InputHelpers.NoRepeatToggle(padState.Buttons.Start == ButtonState.Pressed, ref startPressed, ref toggle))
                {
                    ShowGameMenu();
                }
            }

            #endregion

            #region Mouse

            /// Doubleclick is used when scrolling the board (keep icons viable for further actions)
            timeSinceLastClick += deltaTime;
            MouseState mouseState = Mouse.GetState();
            Vector2 mousePosition = Vector2.Zero;
            mousePosition.X = mouseState.X;
            mousePosition.Y = mouseState.Y;
            bool mouseInWindow = mouseState.X >= 0 && mouseState.X < Renderer.Instance.DeviceWidth &&
                mouseState.Y >= 0 && mouseState.Y < Renderer.Instance.DeviceHeight;
            if (mouseInWindow)
            {
                /// A hold is when the mouse is left down and remains that way a relatively long time
                //
                if (mouseState.LeftButton == ButtonState.Pressed) // Left mouse button is currently pressed
                {
                    if (oldMouseState.LeftButton == ButtonState.Released) // Did it just begin?
                    {
                        // A double click needs a second press within 0.2 s at the exact same
                        // pixel. CenterBoard reads this flag.
                        doubleClick = timeSinceLastClick < 0.2f && mousePosition == oldMousePosition;
                        timeSinceLastClick = 0;
                        SelectPiece(mousePosition);
                        holdTime = 0;
                        holdInProgress = true;
                    }
                    else if (mousePosition == oldMousePosition) // Still down?
                    {
                        holdTime += deltaTime;
                    }
                    else // No, so no hold event
                    {
                        holdInProgress = false;
                    }
                }
                else // Left mouse button is not down...
                {
                    holdInProgress = false;
                }

                if (!finished)
                {
                    // A hold fires after 1.2 s with the mouse perfectly still. Any movement
                    // cancels it until the button is pressed again.
                    if (holdInProgress && holdTime >= 1.2f)
                    {
                        Hold(mousePosition);
                        holdInProgress = false; // Prevent subsequent hold triggers
                    }

                    if (mouseState.LeftButton == ButtonState.Pressed && mousePosition != oldMousePosition)
                    {
                        FreeDrag(mousePosition);
                    }
                    // A release over the menu icon opens the menu only when no drag was in
                    // progress, so ending a drag on the icon does not open it.
                    if (!dragInProgress && oldMouseState.LeftButton == ButtonState.Pressed
                        && mouseState.LeftButton == ButtonState.Released && showMenuRect.Contains(mouseState.X, mouseState.Y))
                    {
                        tapSound.Play();
                        ShowGameMenu();
                    }
                    if (dragInProgress && mouseState.LeftButton == ButtonState.Released)
                    {
                        DragComplete();
                    }
                }

                if (finished && oldMouseState.LeftButton == ButtonState.Pressed &&
                    mouseState.LeftButton == ButtonState.Released &&
                    mainMenuRect.Contains(mouseState.X, mouseState.Y))
                {
                    GoToMainMenu();
                }
            }

            /// Keep mouse info 'for next cycle time' 
            oldMouseState = mouseState;
            oldMousePosition = mousePosition;

            #endregion

            /// Update objects
            UpdateCameraPanning();
            leftBrowser.Update(deltaTime);
            board.Update(deltaTime);

            #region Success and Finishing

            if (!finished)
            {
                /// Check if all pieces on the board have been assembled correctly
                int row, col;
                // row and col are used only when the puzzle is finished, to place the camera
                // target.
                finished = board.TestForSuccess(out row, out col);

                /// Render time as string (for later display)
                if (finished)
                {
                    /// Store final time
                    finalTime = "Time: " + TimeString();

                    /// Close browser when finished, unless player closes it manually
                    if (leftBrowser.Visibility == PieceBrowser.VisibilityState.Open)
                        leftBrowser.ToggleVisibility();

                    /// Remove the selection square
                    board.Unselect();

                    /// Position camera above outline and perform 'rise up' animation
                    targetCameraPosition.X = col - board.NbColumns;
                    targetCameraPosition.Y = -(row - board.NbRows);

                    /// A finished saved game is deleted
                    if (playingSavedGame)
                        DeleteGame();

                    personalBest = false;
                    pbColorAngle = 0;
                    UpdateBestTimes();
                    finishedSince = 0;
                    jinglePlayed = false;
                }
            }
            else
            {
                /// Count the time since the puzzle was finished
                finishedSince += deltaTime;
                
                /// Wait a little before playing the jingle
                if (jinglePlayed == false && finishedSince >= 1f)
                {
                    successJingle.Play();
                    jinglePlayed = true;
                }

                /// The camera moves toward its target position to make the motion look smooth
                /// Move = decayingConst * (dest - current) * deltaTime
                float newPositionScale = 0.25f * deltaTime / 0.1f;
                float distToTargetX = targetCameraPosition.X - cameraPosition.X;
                cameraPosition.X += distToTargetX * newPositionScale;
                float distToTargetX2 = targetCameraPosition.X - cameraPosition.X;
                /// Signs are in different direction - camera went past target position
                if (distToTargetX * distToTargetX2 < 0)
                {
                    /// Position camera exactly on target
                    cameraPosition.X = targetCameraPosition.X;
                }
                float distToTargetY = targetCameraPosition.Y - cameraPosition.Y;
                cameraPosition.Y += distToTargetY * newPositionScale;
                float distToTargetY2 = targetCameraPosition.Y - cameraPosition.Y;
                if (distToTargetY * distToTargetY2 < 0)
                {
                    cameraPosition.Y = targetCameraPosition.Y;
                }
                float distToTargetZ = targetCameraPosition.Z - cameraPosition.Z;
                cameraPosition.Z += distToTargetZ * newPositionScale;
                float distToTargetZ2 = targetCameraPosition.Z - cameraPosition.Z;
                if (distToTargetZ * distToTargetZ2 < 0)
                {
                    cameraPosition.Z = targetCameraPosition.Z;
                }

                /// Fade away the little checker pattern to allow
                /// player to make out the logo
                checkerAlpha += -1f * deltaTime;
                checkerAlpha = MathHelper.Clamp(checkerAlpha, 0, 1f);

                /// Social
                //
                float pbAlpha = (float)Math.Sin(pbColorAngle);
                // The sine maps to [0,1], so the "Personal Best" text pulses at 5 radians per
                // second.
                pbAlpha = (pbAlpha + 1f) * 0.5f; // [-1,1] -> [0,2] -> [0,1]
                newPbColor.A = (byte)(pbAlpha * 255f); 
                pbColorAngle = MathHelper.WrapAngle(pbColorAngle + 5f * deltaTime);

            }

            #endregion

            /// Fade away icons in a smooth transition when starting to drag
            iconsAlpha += (dragInProgress && !lastClickWasOnIcon) ?
                -iconsAlphaSpeed * deltaTime : iconsAlphaSpeed * deltaTime;
            iconsAlpha = MathHelper.Clamp(iconsAlpha, 0, 1f);

            /// Update the selection color phase
            selColorPhase += deltaTime * 4f;
            selColorPhase = MathHelper.WrapAngle(selColorPhase);
        }

        private void DrawTile(Box box, Vector2 tile, int row, int col, Matrix projection)
        {
            Vector3 position = Vector3.Zero;
            position.X = tile.X * col;
            position.Y = tile.Y * row;
            box.Position = position * boardZoom;
            Matrix wvp = Matrix.CreateTranslation(box.Position) * projection;
            box.RenderMeshFast(wvp);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// Then, calls each of the components' Draw() methods.
        /// </summary>
        public override void Draw()
        {
            Renderer.Instance.Clear(Color.Black);

            Renderer.Instance.Wireframe = wireframe;
            Matrix view = Matrix.Identity;
            view.Translation = cameraPosition;
            Matrix wvp = Matrix.Invert(view) * projection;

            /// Draw the mirrored board and the photo
            //
            board3dEffect.Texture = redBackground;
            Renderer.Instance.Filtering = true;
            Vector2 tile = Vector2.Zero;

            /// Size it to be as big as the page
            //
            if (horizontalPhoto)
            {
                tile.X = 4;
                tile.Y = 3;
            }
            else
            {
                tile.X = 3;
                tile.Y = 4;
            }
            /// Mirror the picture outside of the board
            //
            Box box = board3d;
            board3dEffect.DiffuseColor = board3dColor * 0.5f;
            // Tiles step by 2 in units of tile size, and the box spans twice the 4x3 or 3x4 unit.
            // Even rows and columns hold unmirrored copies; odd ones hold the mirrored boxes drawn
            // next.
            for (int row = -2; row <= 2; row += 2)
            {
                for (int col = -4; col <= 4; col += 2)
                {
                    /// Exclude the central tile
                    if (col != 0 || row != 0)
                    {
                        DrawTile(box, tile, row, col, wvp);
                    }
                }
            }
            box = board3dMirrorU;
            for (int row = -2; row <= 2; row += 2)
            {
                for (int col = -3; col <= 3; col += 2)
                {
                    // Only the eight tiles touching the central board are drawn at full colour.
                    // Farther rings are dimmed to half.
                    board3dEffect.DiffuseColor = (Math.Abs(row) > 1 ||
                        Math.Abs(col) > 1) ? board3dColor * 0.5f : board3dColor;
                    DrawTile(box, tile, row, col, wvp);
                }
            }
            box = board3dMirrorV;
            for (int row = -3; row <= 3; row += 2)
            {
                for (int col = -4; col <= 4; col += 2)
                {
                    board3dEffect.DiffuseColor = (Math.Abs(row) > 1 ||
                        Math.Abs(col) > 1) ? board3dColor * 0.5f : board3dColor;
                    DrawTile(box, tile, row, col, wvp);
                }
            }
            box = board3dMirrorUV;
            for (int row = -3; row <= 3; row += 2)
            {
                for (int col = -3; col <= 3; col += 2)
                {
                    board3dEffect.DiffuseColor = (Math.Abs(row) > 1 ||
                        Math.Abs(col) > 1) ? board3dColor * 0.5f : board3dColor;
                    DrawTile(box, tile, row, col, wvp);
                }
            }
            /// Draw the central picture that is supposed to be the puzzle
            //
            board3dEffect.DiffuseColor = board3dColor;
            box = board3d;
            /// Show the dimmed photo when toggled on
            //
            if (photoToggle || takingScreenshot)
            {
                board3dEffect.Texture = photo;
                board3dEffect.DiffuseColor = board3dColor * 0.5f;
            }
            DrawTile(box, tile, 0, 0, wvp);

            /// Draw the pieces on the board
            //
            boardEffect.Parameters["WorldViewProj"].SetValue(wvp);
            boardEffect.Texture2 = wireframe ? white : alphapiece;

            SetLinesColor(linesColor);
            board.DrawShapes(wvp, linesEffect);
            board.Draw(boardEffect, wvp, linesEffect);

            SetLinesColor(misplacedColor);
            board.DrawMisplaced(wvp, linesEffect);

            SetLinesColor(linesColor);
            // dragPosition keeps its last value after a drag ends. It only matters here while
            // dragInProgress is true.
            bool touchInBrowser = leftBrowser.Contains(dragPosition);
            bool dragOverBrowser = dragInProgress && touchInBrowser;
            bool dragOutsideBrowser = dragInProgress && !touchInBrowser;

            /// Draw selection square (not while dragging)
            //
            if (!dragOverBrowser)
            {
                SetLinesColor(selectionColor);
                board.DrawSelection(boardEffect, wvp, dragOutsideBrowser, linesEffect);
                SetLinesColor(linesColor);
            }

            #region Browser


            /// Screen shot hides the visible elements
            //
            if (!takingScreenshot)
            {
                if (!finished || leftBrowser.Visibility != PieceBrowser.VisibilityState.Closed)
                {
                    leftBrowser.Draw(wvp, cameraPosition, timeSinceLastTouchInBrowser, linesEffect,
                        linesColor, selectionColor);
                }
            }

            Renderer.Instance.Wireframe = wireframe;

            #endregion

            #region Selection Border

            /// Selection border is drawn last to ensure it is always seen
            //
            if (dragOverBrowser)
            {
                SetLinesColor(selectionColor);
                board.DrawSelection(boardEffect, wvp, dragOutsideBrowser, linesEffect);
                SetLinesColor(linesColor);
            }
            #endregion

            #region On-Screen Buttons

            if (!finished && iconsAlpha > 0 && !takingScreenshot)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                    SamplerState.LinearClamp, DepthStencilState.None,
                    RasterizerState.CullNone);
                // iconsAlpha is clamped to [0,1], so this byte stays within 0..255.
                iconsColor.A = (byte)(iconsAlpha * 255f);
                PlaceIcons();
                spriteBatch.Draw(showChecker, showCheckerRect, iconsColor);
                spriteBatch.Draw(centerBoard, centerBoardRect, iconsColor);
                spriteBatch.Draw(scrollBoard, scrollBoardRect, iconsColor);
                spriteBatch.Draw(showMenu, showMenuRect, iconsColor);
                spriteBatch.End();
            }

            #endregion

            #region Results

            if (finished)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                    SamplerState.LinearClamp, DepthStencilState.None,
                    RasterizerState.CullNone);

                /// Calculate time text placement
                float timeSize = 1f;
                float timeScale = Renderer.Instance.DeviceWidth / 800.0f;
                Vector2 timeStringSize = timeFont.MeasureString(finalTime);
                successRect.X = 0; successRect.Y = 0;
                successRect.Width = Renderer.Instance.DeviceWidth;
                // The band height is twice the scaled text height. successRect is reused below for
                // the banner and the border overlay.
                successRect.Height = (int)(timeStringSize.Y * timeScale * timeSize) * 2;
                /// Draw
                Vector2 timePos = Vector2.Zero;
                timePos.X = Renderer.Instance.DeviceWidth * 0.5f -
                    timeStringSize.X * timeSize * timeScale * 0.5f;
                timePos.Y = Renderer.Instance.DeviceHeight * 0.07f;
                /// Shift to the left if new pb and horz. photo
                if (personalBest && horizontalPhoto) timePos.X = Renderer.Instance.DeviceWidth * 0.5f -
                    timeStringSize.X * timeSize * timeScale;
                spriteBatch.DrawString(timeFont, finalTime, timePos,
                    textColor, 0, Vector2.Zero, timeScale * timeSize, SpriteEffects.None, 0);

                #region Social Functions

                if (personalBest)
                {
                    /// Personal best shifted to right
                    string pbText = "Personal Best  ";
                    timeStringSize = timeFont.MeasureString(pbText);
                    timePos.X = Renderer.Instance.DeviceWidth * 0.95f - timeStringSize.X * timeScale * timeSize;
                    spriteBatch.DrawString(timeFont, pbText, timePos,
                        newPbColor, 0, Vector2.Zero, timeScale * timeSize, SpriteEffects.None, 0);
                }
                #endregion

                successRect.X = (int)(Renderer.Instance.DeviceWidth * 0.05f);
                successRect.Y = (int)(Renderer.Instance.DeviceHeight * 0.4f);
                successRect.Width = (int)(Renderer.Instance.DeviceWidth * 0.90f);
                // The height keeps the completed image's aspect ratio at 90 percent of the screen
                // width.
                successRect.Height = successRect.Width * completedText.Height / completedText.Width;
                spriteBatch.Draw(completedText, successRect, Color.White);

                iconsColor.A = 255;
                spriteBatch.Draw(mainMenu, mainMenuRect, iconsColor);

                /// At the end, fade away the checker pattern based on a timer
                //
                successRect.X = 0;
                successRect.Y = 0;
                successRect.Width = Renderer.Instance.DeviceWidth;
                successRect.Height = Renderer.Instance.DeviceHeight;
                // The border fades in as checkerAlpha falls from 1 to 0, which takes one second
                // after finishing.
                spriteBatch.Draw(blackBorder, successRect, Color.White * (1f - checkerAlpha));
                spriteBatch.End();
            }
            #endregion
            
            /// Restore depth buffer state for next frame
            Renderer.Instance.EnableDepthBuffer(true);
            base.Draw();
        }

        private void PlaceIcons()
        {
            int iconSize = (int)(Renderer.Instance.DeviceWidth * 0.1f);
            if (horizontalIcons)
            {
                showCheckerRect.Y = centerBoardRect.Y = scrollBoardRect.Y =
                    showMenuRect.Y;
                if (leftBrowser.Side == PieceBrowser.DrawSide.Left)
                {
                    showCheckerRect.X = iconSize * 5;
                    centerBoardRect.X = iconSize * 6;
                    scrollBoardRect.X = iconSize * 7;
                    showMenuRect.X = iconSize * 9;
                }
                else
                {
                    showCheckerRect.X = 0;
                    centerBoardRect.X = iconSize;
                    scrollBoardRect.X = iconSize * 2;
                    showMenuRect.X = iconSize * 4;
                }
            }
            else
            {
                showMenuRect.X = leftBrowser.Side == PieceBrowser.DrawSide.Left ? iconSize * 9 : 0;
                showCheckerRect.X = centerBoardRect.X = scrollBoardRect.X = showMenuRect.X;
                showCheckerRect.Y = 0;
                centerBoardRect.Y = iconSize;
                scrollBoardRect.Y = iconSize * 2;
            }
        }

        private Rectangle FingerRect(Vector2 position)
        {
            Rectangle result = Rectangle.Empty;
            result.Width = result.Height = (int)(Renderer.Instance.DeviceWidth * 0.17f);
            result.X = (int)(position.X - result.Width * 0.5f);
            result.Y = (int)(position.Y - result.Height * 0.5f);
            return result;
        }

        #region XML save/load

        /// <summary>
        /// Asks the screen to save its state to the specified XmlWriter
        /// </summary>
        /// <param name="writer"></param>
        public override void SaveState(XmlWriter writer)
        {
            /// Store background screen (it is handling camera settings)
            base.SaveState(writer);
            
            writer.WriteStartElement("screen");
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("playingsavedgame", playingSavedGame.ToString());
            writer.WriteEndElement();

            Serializer.Instance.Save("JigsawGuru", "tombstone.puzzle.xml", SavePuzzle);
        }

        /// <summary>
        /// Loads the state of the specified xmlNode
        /// </summary>
        /// <param name="xmlNode">The node to load from.</param>
        public override void LoadState(XElement xmlNode)
        {
            XAttribute savedgameAtt = xmlNode.Attribute("playingsavedgame");
            playingSavedGame =
                savedgameAtt != null ? bool.Parse(savedgameAtt.Value) : playingSavedGame;
        }

        #endregion

        #endregion

        #endregion

        #region Private Methods

        #region Generic Methods

        private void SetLinesColor(Vector3 color)
        {
            // The colour is written into either BasicEffect's diffuse colour or the FixedColor
            // parameter, with alpha forced to 1.
            if (linesEffect is BasicEffect)
            {
                (linesEffect as BasicEffect).DiffuseColor = color;
            }
            else
            {
                linesEffect.Parameters["FixedColor"].SetValue(
                    color.X * Vector4.UnitX + color.Y * Vector4.UnitY +
                    color.Z * Vector4.UnitZ + Vector4.UnitW);
            }
        }

        /// <summary>
        /// Turns registered time into a nice string
        /// </summary>
        private string TimeString()
        {
            // Hours are not wrapped into days; a game of 25 hours or more shows only the hours
            // part past a whole day.
            return String.Format("{0:00}:{1:00}:{2:00}",
                completionTime.Hours, completionTime.Minutes, completionTime.Seconds);
        }

        #endregion

        #region Board Zoom and Pan, Camera

        private void Zoom(float scaleChange)
        {
            /// Limits so the user cannot over zoom the camera (yes, let's call it a 'camera'...)
            cameraPosition.Z = MathHelper.Clamp(cameraPosition.Z - scaleChange,
                zoomInLimit * boardZoom, zoomOutLimit * boardZoom);
        }

        private void CenterBoard()
        {
            /// Double tap: zoom out, scroll board to center of board
            //
            if (doubleClick)
            {
                // Panning by minus the current position brings the board back to the origin,
                // within the panning limits.
                Panning(-board.BoardPosition.X, -board.BoardPosition.Y);
                cameraPosition.Z = CameraFullHeight().Z;
                horizontalIcons = false;
            }
            else
            {
                /// Reset zoom and scroll board to initial position
                //
                Vector3 initialPosition = CameraInitialPosition();
                cameraPosition.Z = initialPosition.Z;
                /// Push the board to the side so the panel doesn't obstruct the view
                //
                if (leftBrowser.Side == PieceBrowser.DrawSide.Left)
                    initialPosition = -initialPosition;
                else
                {
                    initialPosition.Y = -initialPosition.Y;
                }
                board.BoardPosition = initialPosition;

                horizontalIcons = horizontalPhoto;
            }
        }

        /// <summary>
        /// Panning amount must stay constant between frames and zoom
        /// It musn't matter where the board is located
        /// </summary>
        /// <param name="deltaX"></param>
        /// <param name="deltaY"></param>
        private void Panning(float deltaX, float deltaY)
        {
            Vector3 p = board.BoardPosition;
            // Each axis is clamped separately to the symmetric range ±panningLimit.
            p.X = MathHelper.Clamp(p.X + deltaX, -panningLimit.X, panningLimit.X);
            p.Y = MathHelper.Clamp(p.Y + deltaY, -panningLimit.Y, panningLimit.Y);

            /// Update board position in model view projection
            board.BoardPosition = p;
        }

        /// <summary>
        /// This is used to keep camera and board in sync
        /// </summary>
        private void UpdateCameraPanning()
        {
            if (!finished)
            {
                // The camera mirrors the board offset while playing. After finishing, the rise
                // animation owns the camera position instead.
                cameraPosition.X = -board.BoardPosition.X;
                cameraPosition.Y = -board.BoardPosition.Y;
            }
        }

        /// <summary>
        /// Height of the camera that shows the full board
        /// </summary>
        /// <returns></returns>
        private Vector3 CameraFullHeight()
        {
            Vector3 v = Vector3.Zero;
            if (horizontalPhoto)
            {
                v.Z = 2f * 1.299f;
            }
            else
            {
                v.Z = 2f * 1.732f;
            }
            v.Z *= boardZoom;
            return v;
        }

        /// <summary>
        /// Determines the initial camera position.
        /// This is used when the screen is reset and when the position is reset.
        /// </summary>
        private Vector3 CameraInitialPosition()
        {
            Vector3 v = Vector3.Zero;
            if (horizontalPhoto)
            {
                // On a horizontal photo the starting height depends on the screen aspect: at
                // 800x480, 1.732 * 0.6 * 2 / 0.6 gives 3.464 * zoom.
                v.Z = 1.732f / Renderer.Instance.DeviceWidth * Renderer.Instance.DeviceHeight;
                v.Z = v.Z * 2f;
                v.Z = v.Z / 0.6f;
                v.Z *= boardZoom;
                v.X = -4f / 3f * boardZoom;
                v.Y = -0.25f * boardZoom;
            }
            else
            {
                v.Z = 2f * 1.732f;
                v.Z *= boardZoom;
                v.X = -1f * boardZoom;
            }
            return v;
        }

        #endregion

        #region Board Initialization and Piece Size

        /// <summary>
        /// Changes the photo and piece sizes.
        /// </summary>
        /// <param name="newPhotoFile">The name of the photo file.</param>
        private void ChangePhotoAndPieceSize(string newPhotoFile, int newSize)
        {
            photo = Renderer.Instance.LoadTexture(contentMgr, newPhotoFile, ".jpg");
            photoFile = newPhotoFile;
            horizontalPhoto = photo.Width >= photo.Height;
            horizontalIcons = horizontalPhoto;

            /// Set new photo for in game menu (might have changed)
            inGameMenuParams[0] = photo;

            /// Set new photo to board, where both visible and hidden (when kbd ctrl is pressed) photo are used
            boardEffect.Texture = photo;
            board3dEffect.Texture = photo;

            pieceSize = newSize; // Default size most of the time

            /// Zoom accordingly to piece size
            boardZoom = 256f / pieceSize;
            cameraPosition = CameraInitialPosition();
            targetCameraPosition = cameraPosition;
            // Z is set to 1.4 times the full-board height, so the finishing animation rises above
            // the view that shows the whole board.
            targetCameraPosition.Z = CameraFullHeight().Z * 1.4f; // Never initial position
            /// Panning limit is based on screen resolution, photo orientation and zoom level
            if (horizontalPhoto)
            {
                panningLimit.Y = 3.8653f * boardZoom;
                // The horizontal limit shrinks as the screen gets wider. At 800x480 it is (6 - 2 *
                // 0.31735 * 1.667) * zoom, about 4.94 * zoom.
                panningLimit.X = (6f - 2f * .31735f * Renderer.Instance.DeviceWidth / Renderer.Instance.DeviceHeight) * boardZoom;
                zoomOutLimit = 7.8f;
            }
            else
            {
                panningLimit.Y = 5.3653f * boardZoom;
                panningLimit.X = (4.5f - 2f * .31735f * Renderer.Instance.DeviceWidth / Renderer.Instance.DeviceHeight) * boardZoom;
                zoomOutLimit = 10.400001f;
            }

            /// Create board
            //
            float boardFactor = 1.5f * boardZoom;
            CreateBoard3d(boardFactor);

            // Rows and columns come from integer division of the photo size by the piece size. A
            // 1024x768 photo with 256-pixel pieces gives 3 rows and 4 columns; a remainder is
            // dropped.
            board = new Board(photo.Height / pieceSize, photo.Width / pieceSize);
            // The board and the browser are seeded from the clock, so every new game gets a
            // different cut and shuffle.
            board.GeneratePieces((int)DateTime.Now.Ticks); /// Seed = timestamp
            board.CreateMesh(true);
            board.CreateOutline();
            board.PanningLimit = panningLimit;
            board.BoardPosition = -cameraPosition;
            board.LoadContent(contentMgr);


            /// Create piece browser (left)
            //
            leftBrowser = new PieceBrowser(board);
            leftBrowser.SetAllPieces();
            leftBrowser.ShufflePieces((int)DateTime.Now.Ticks);
            leftBrowser.Orientation = PieceBrowser.DrawOrientation.Vertical;
            leftBrowser.Side = PieceBrowser.DrawSide.Left;
            leftBrowser.NavigationBarVisible = false;
            leftBrowser.Thickness = 2; /// This is the 'normal' thickness
            if (leftBrowser.IsVertical == false)
            {
                /// smaller pieces, thinner thickness
                leftBrowser.Thickness = 1;
            }
            leftBrowser.LoadContent(contentMgr);
            leftBrowser.ToggleVisibility();
            // Calling Update once with a full second lets the browser opening animation finish
            // before the first frame is drawn.
            leftBrowser.Update(1);
        }

        private void CreateBoard3d(float boardFactor)
        {
            if (horizontalPhoto)
            {
                board3d = new Box("board", new BoxData(
                    new Vector3(-4f / 3f * boardFactor, -boardFactor, -0.01f),
                    new Vector3(4f / 3f * boardFactor, boardFactor, 0f)));
                board3dMirrorU = new Box("board", new BoxData(
                    new Vector3(-4f / 3f * boardFactor, -boardFactor, -0.01f),
                    new Vector3(4f / 3f * boardFactor, boardFactor, 0f)));
                board3dMirrorV = new Box("board", new BoxData(
                    new Vector3(-4f / 3f * boardFactor, -boardFactor, -0.01f),
                    new Vector3(4f / 3f * boardFactor, boardFactor, 0f)));
                board3dMirrorUV = new Box("board", new BoxData(
                    new Vector3(-4f / 3f * boardFactor, -boardFactor, -0.01f),
                    new Vector3(4f / 3f * boardFactor, boardFactor, 0f)));
            }
            else
            {
                board3d = new Box("board", new BoxData(
                    new Vector3(-boardFactor, -4f / 3f * boardFactor, -0.01f),
                    new Vector3(boardFactor, 4f / 3f * boardFactor, 0f)));
                board3dMirrorU = new Box("board", new BoxData(
                    new Vector3(-boardFactor, -4f / 3f * boardFactor, -0.01f),
                    new Vector3(boardFactor, 4f / 3f * boardFactor, 0f)));
                board3dMirrorV = new Box("board", new BoxData(
                    new Vector3(-boardFactor, -4f / 3f * boardFactor, -0.01f),
                    new Vector3(boardFactor, 4f / 3f * boardFactor, 0f)));
                board3dMirrorUV = new Box("board", new BoxData(
                    new Vector3(-boardFactor, -4f / 3f * boardFactor, -0.01f),
                    new Vector3(boardFactor, 4f / 3f * boardFactor, 0f)));
            }

            board3d.CreateTexturedMesh(board3dEffect, Vector2.Zero, Vector2.One);
            // The two vectors passed here set the texture coordinates of the corners. Swapping
            // them flips the photo horizontally, vertically or both, so neighbouring tiles mirror
            // seamlessly.
            board3dMirrorU.CreateTexturedMesh(board3dEffect, Vector2.UnitX, Vector2.UnitY);
            board3dMirrorV.CreateTexturedMesh(board3dEffect, Vector2.UnitY, Vector2.UnitX);
            board3dMirrorUV.CreateTexturedMesh(board3dEffect, Vector2.One, Vector2.Zero);
        }
        #endregion

        #region Input

        #region Selection/Movements

        private void SelectPiece(Vector2 position)
        {
            if (!finished)
            {
                lastClickWasOnIcon = false;

                board.Unselect();
                board.EndDrag();

                leftBrowser.Select(position);
                leftBrowser.TouchToFlick(position);

                // Touches handled by the browser opening animation, or landing inside the panel,
                // never reach the board or the icons.
                if (!leftBrowser.TouchToOpen(position))
                {
                    // Touch not handled by browser animation, ignore click if it is contains 
                    // inside the sideways panel
                    if (!leftBrowser.Contains(position))
                    {
                        /// Handle on-screen buttons
                        //
                        lastClickWasOnIcon = true;
                        int x = (int)position.X;
                        int y = (int)position.Y;
                        if (showCheckerRect.Contains(x, y))
                        {
                            tapSound.Play();
                            photoToggle = !photoToggle;
                        }
                        else if (centerBoardRect.Contains(x, y))
                        {
                            tapSound.Play();
                            CenterBoard();
                        }
                        else if (scrollBoardRect.Contains(x, y))
                        {
                            tapSound.Play();
                            board.StartDrag(position);
                        }
                        else if (showMenuRect.Contains(x, y))
                        {
                        }
                        else
                        {
                            lastClickWasOnIcon = false;
                            board.Select(position, cameraPosition);
                        }
                    }
                    else
                    {
                        timeSinceLastTouchInBrowser = 0;
                    }
                }
                else
                {
                    timeSinceLastTouchInBrowser = 0;
                }
            }
        }

        #endregion

        #region Game Menus, Simple State Machine

        /// <summary>
        /// Shows the in-game menu
        /// View: The one and only puzzle screen
        /// Control: flow of game according to player choice
        /// Model: just the puzzle
        /// </summary>
        private void ShowGameMenu()
        {
            inGameMenuParams[2] = TimeString();
            GameScreenManager.Instance.Select("InGameMenu", inGameMenuParams);
        }

        /// <summary>
        /// Gotos the next screen.
        /// </summary>
        /// <returns></returns>
        public override IGameScreen GoToNextScreen()
        {
            inGameMenuParams[0] = photo;
            inGameMenuParams[1] = this;
            inGameMenuParams[2] = TimeString();
            return GameScreenManager.Instance.Select("InGameMenu", inGameMenuParams);
        }

        /// <summary>
        /// Display the main menu
        /// </summary>
        private void GoToMainMenu()
        {
            GameScreenManager.Instance.Select("MainMenu", null);
        }

        #endregion

        #region Gestures

        /// <summary>
        /// Show a help for the placement of the selected pice on the board
        /// </summary>
        /// <param name="position">The position.</param>
        private void Hold(Vector2 position)
        {
            if (leftBrowser.Contains(position))
            {
                /// Browsing piece shape with a hold event would be fun but useless
                return;
            }
            else
            {
                board.Hold(position, cameraPosition);
            }
        }

        /// <summary>
        /// Continuous drag of the piece on and off the puzzle
        /// </summary>
        /// <param name="position">The position.</param>
        private void FreeDrag(Vector2 position)
        {
            dragInProgress = true;
            dragPosition = position;

            Vector2 touchPoint = position;
            /// Deplace piece above finger so you can see it
            /// From bottom of screen to some height the offset from the hand goes from
            /// screen width * 0.09 to 0
            float pieceOffset = Renderer.Instance.DeviceWidth * 0.09f;
            float yThresh = Renderer.Instance.DeviceHeight * 0.85f;
            if (position.Y > yThresh)
            {
                // Below 85 percent of the height, the lift falls linearly to 0 at the bottom edge.
                // At the very bottom the piece sits under the finger.
                pieceOffset *= (Renderer.Instance.DeviceHeight - position.Y) / (Renderer.Instance.DeviceHeight - yThresh);
            }
            touchPoint.Y -= pieceOffset;
            // The point is kept one pixel inside the screen so the browser and board never get an
            // off-screen position.
            touchPoint.Y = MathHelper.Clamp(touchPoint.Y, 1, Renderer.Instance.DeviceHeight - 1);
            leftBrowser.MovePiece(touchPoint);

            /// Limit position of pieces when dragging outside browser
            Vector2 limitedPos = leftBrowser.LimitPosition(position);
            Vector2 limitedTouchPoint = leftBrowser.LimitPosition(touchPoint);

            board.MovePiece(limitedPos, limitedTouchPoint, cameraPosition,
                leftBrowser.Contains(touchPoint));
            UpdateCameraPanning();
        }

        /// <summary>
        /// End the free drag gesture
        /// </summary>
        private void DragComplete()
        {
            dragInProgress = false;
            bool dragOverBrowser = leftBrowser.Contains(dragPosition);
            // Selections are read before cleanup because EndDrag and DragComplete may clear them.
            bool handledByBrowser = leftBrowser.HasSelection;
            bool handledByBoard = board.HasSelection;

            /// Clean up anyway
            if (handledByBrowser)
                leftBrowser.EndDrag();
            if (handledByBoard)
            {
                List<Piece> pieceList = board.DragComplete(dragOverBrowser);
                if (dragOverBrowser)
                {
                    // Pieces dropped over the browser are handed back to it at the board's drag
                    // position.
                    leftBrowser.Drop(board.DragPosition, pieceList);
                }
            }
            board.Unselect();
        }

        #endregion

        #region Save Game, Serialization

        public bool SaveGameExists()
        {
            string name = Path.GetFileNameWithoutExtension(photoFile);
            return Serializer.Instance.FileExists("JigsawGuru", name + ".info.xml");
        }

        public string PhotoFileName()
        {
            return Path.GetFileNameWithoutExtension(photoFile);
        }

        private void DeleteGame()
        {
            // The info file is the marker for a saved game. Without it, the puzzle and screenshot
            // files are left untouched.
            if (SaveGameExists())
            {
                try
                {
                    string name = Path.GetFileNameWithoutExtension(photoFile);
                    Serializer.Instance.Delete("JigsawGuru", name + ".xml");
                    Serializer.Instance.Delete("JigsawGuru", name + ".info.xml");
                    Serializer.Instance.Delete("JigsawGuru", name + ".shot.jpg");
                }
                catch { }
            }
        }

        #region Social Functions - Best Times

        /// Updates the best times from actual file
        private void UpdateBestTimes()
        {
            // The times file is reread each time; a failed read leaves the list empty or partial,
            // and the game goes on.
            bestTimes.Clear();
            string fileName = Path.GetFileNameWithoutExtension(photoFile) + ".times.xml";
            if (Serializer.Instance.FileExists("JigsawGuru", fileName))
            {
                try
                {
                    Serializer.Instance.Load("JigsawGuru", fileName, LoadBestTimes);
                }
                catch { }
            }

            /// Simulate a temporary one to compare with that in file
            BestTime thisTime = new BestTime(board.NbRows, board.NbColumns,
                completionTime, DateTime.Now, HelpUsed);

            bool alreadyPlayed = false;
            foreach (BestTime existingBest in bestTimes)
            {
                /// test if exists and if it is better
                if (existingBest.SameCategory(thisTime))
                {
                    // A time that does not beat the stored one in the same category leaves
                    // personalBest false and the file unchanged.
                    if (!existingBest.Improved(thisTime)) return;
                    alreadyPlayed = true;
                    break;
                }
            }
            /// Add to file if not found
            if (!alreadyPlayed) bestTimes.Add(thisTime);

            // Reaching here means either a first time in this category or an improvement, and both
            // count as a personal best.
            personalBest = true;
            /// Save the file with our best time
            try
            {
                Serializer.Instance.Save("JigsawGuru", fileName, SaveBestTimes);
            }
            catch { }
        }

        private void LoadBestTimes(System.IO.Stream stream)
        {
            XDocument file = XDocument.Load(stream);

            IEnumerator<XElement> puzzle = file.Elements("puzzle").GetEnumerator();
            if (puzzle.MoveNext())
            {
                XElement puzzleNode = puzzle.Current;
                if (puzzleNode.HasElements)
                {
                    foreach (var child in puzzleNode.Elements())
                    {
                        BestTime bTime = BestTime.Load(child);
                        if (bTime != null)
                            bestTimes.Add(bTime);
                    }
                }
            }
        }

        private void SaveBestTimes(System.IO.Stream stream)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.CloseOutput = true;
            settings.Indent = true;
            using (StreamWriter sw = new StreamWriter(stream))
            {
                XmlWriter writer = XmlWriter.Create(sw, settings);
                writer.WriteStartDocument();
                writer.WriteStartElement("puzzle");
                writer.WriteAttributeString("photo", photoFile);

                foreach (BestTime rec in bestTimes)
                {
                    rec.Save(writer);
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
        }
        #endregion

        /// <summary>
        /// Save current view as a screenshot
        /// </summary>
        /// <param name="stream"></param>
        private void SaveScreenshot(System.IO.Stream stream)
        {
            try
            {
                RenderTarget2D target = Renderer.Instance.CreateRenderTarget(
                    Renderer.Instance.DeviceWidth, Renderer.Instance.DeviceHeight);
                Renderer.Instance.SetRenderTarget(target);
                // The screenshot flag hides the browser and icons and shows the photo. The camera
                // is moved to the full-board view for this one frame, then restored.
                takingScreenshot = true;
                Vector3 oldCameraPos = cameraPosition;
                cameraPosition.X = cameraPosition.Y = 0;
                cameraPosition.Z = CameraFullHeight().Z;
                Draw();
                takingScreenshot = false;
                cameraPosition = oldCameraPos;
                Renderer.Instance.SetRenderTarget(null);

                int width = horizontalPhoto ? 256 : 192;
                int height = horizontalPhoto ? 192 : 256;
                RenderTarget2D downsizedTarget = Renderer.Instance.CreateRenderTarget(width, height);
                Renderer.Instance.SetRenderTarget(downsizedTarget);

                screenshotDestRect.X = screenshotDestRect.Y = 0;
                screenshotDestRect.Width = width;
                screenshotDestRect.Height = height;

                screenshotSourceRect.Height = Renderer.Instance.DeviceHeight;
                // The source is the screen height cropped to the thumbnail aspect and centred. At
                // 800x480 horizontal, 480 * 256 / 192 = 640 wide, from x = 80.
                screenshotSourceRect.Width = screenshotSourceRect.Height * width / height;
                screenshotSourceRect.Y = 0;
                screenshotSourceRect.X = (Renderer.Instance.DeviceWidth - screenshotSourceRect.Width) / 2;

                Renderer.Instance.Clear(Color.Black);
                Renderer.Instance.Wireframe = false;
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque,
                    SamplerState.LinearClamp, DepthStencilState.None,
                    RasterizerState.CullNone);

                // The colour's alpha has no effect under BlendState.Opaque, but its RGB still
                // tints the image.
                spriteBatch.Draw(target, screenshotDestRect, screenshotSourceRect, backgroundColor);

                spriteBatch.End();
                Renderer.Instance.SetRenderTarget(null);

                downsizedTarget.SaveAsJpeg(stream, width, height);
            }
            catch { }
        }

        /// <summary>
        /// Save all the library state in order to resume playing
        /// </summary>
        /// <returns></returns>
        public bool SaveGame()
        {
            try
            {
                string name = Path.GetFileNameWithoutExtension(photoFile);
                Serializer.Instance.Save("JigsawGuru", name + ".xml", SavePuzzle);
                Serializer.Instance.Save("JigsawGuru", name + ".info.xml", SaveInfo);
                // The flag is set before the screenshot, so a later finish deletes these files
                // even if the screenshot fails.
                playingSavedGame = true;

                Serializer.Instance.Save("JigsawGuru", name + ".shot.jpg", SaveScreenshot);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Save as XML a bunch of insights about the game
        /// </summary>
        /// <param name="stream"></param>
        private void SaveInfo(System.IO.Stream stream)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.CloseOutput = true;
            settings.Indent = true;
            using (StreamWriter sw = new StreamWriter(stream))
            {
                XmlWriter writer = XmlWriter.Create(sw, settings);
                writer.WriteStartDocument();
                writer.WriteStartElement("puzzle");
                writer.WriteAttributeString("photo", photoFile);
                writer.WriteAttributeString("rows", board.NbRows.ToString());
                writer.WriteAttributeString("columns", board.NbColumns.ToString());
                writer.WriteAttributeString("time", completionTime.ToString());
                writer.WriteAttributeString("date", DateTime.Now.ToString());
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// Save as XML all the elements that describe the game so it can be saved and resumed
        /// </summary>
        /// <param name="stream"></param>
        private void SavePuzzle(System.IO.Stream stream)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.CloseOutput = true;
            settings.Indent = true;
            using (StreamWriter sw = new StreamWriter(stream))
            {
                XmlWriter writer = XmlWriter.Create(sw, settings);
                writer.WriteStartDocument();
                WriteXml(writer);
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
        }

        private void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("puzzle");
            writer.WriteAttributeString("photo", photoFile);

            /// Camera settings
            writer.WriteElementString("piecesselection", piecesSelection.ToString());
            writer.WriteElementString("piecesize", pieceSize.ToString());
            writer.WriteElementString("cameraposition", cameraPosition.ToXmlString());

            /// Game Info
            writer.WriteElementString("time", completionTime.ToString());

            /// Hints
            writer.WriteElementString("showmisplaced", showMisplacedUses.ToString());
            writer.WriteElementString("showshapes", showShapesUses.ToString());
            writer.WriteElementString("sortborders", sortBordersUses.ToString());
            writer.WriteElementString("reorientate", reorientateUses.ToString());
            writer.WriteElementString("horizontalicons", horizontalIcons.ToString());

            /// Board's pieces
            if (board != null)
                board.WriteXml(writer);

            /// Browsable pieces
            if (leftBrowser != null)
                leftBrowser.WriteXml(writer);

            writer.WriteEndElement();
        }

        private void LoadGame(string photoFile)
        {
            string name = Path.GetFileNameWithoutExtension(photoFile);
            Serializer.Instance.Load("JigsawGuru", name + ".xml", LoadPuzzle);
        }

        /// <summary>
        /// Reads the puzzle description from the saved XML file
        /// </summary>
        /// <param name="stream"></param>
        private void LoadPuzzle(System.IO.Stream stream)
        {
            XDocument file = XDocument.Load(stream);

            IEnumerator<XElement> puzzle = file.Elements("puzzle").GetEnumerator();
            if (puzzle.MoveNext())
            {
                XElement puzzleNode = puzzle.Current;
                ReadXml(puzzleNode);
            }
        }

        /// <summary>
        /// Read the XML data and initialize the member variables
        /// </summary>
        /// <param name="xmlNode"></param>
        private void ReadXml(XElement xmlNode)
        {
            XAttribute photo = xmlNode.Attribute("photo");
            photoFile = photo != null ? photo.Value : null;

            foreach (XElement node in xmlNode.Elements())
            {
                switch (node.Name.ToString())
                {
                    case "piecesselection":
                        piecesSelection = int.Parse(node.Value);
                        break;
                    case "piecesize":
                        pieceSize = int.Parse(node.Value);
                        break;
                    case "cameraposition":
                        // The camera is read before the board element, so ReadBoard can place the
                        // board at -cameraPosition. This relies on the element order written by
                        // WriteXml.
                        cameraPosition = cameraPosition.FromXmlString(node.Value);
                        break;
                    case "time":
                        completionTime = TimeSpan.Parse(node.Value);
                        break;
                    case "showmisplaced":
                        showMisplacedUses = int.Parse(node.Value);
                        break;
                    case "showshapes":
                        showShapesUses = int.Parse(node.Value);
                        break;
                    case "sortborders":
                        sortBordersUses = int.Parse(node.Value);
                        break;
                    case "reorientate":
                        reorientateUses = int.Parse(node.Value);
                        break;
                    case "horizontalicons":
                        horizontalIcons = bool.Parse(node.Value);
                        break;
                    case "board":
                        ReadBoard(node);
                        break;
                    case "browser":
                        ReadBrowser(node);
                        break;
                }
            }
        }

        private void ReadBoard(XElement xmlNode)
        {
            XAttribute rows = xmlNode.Attribute("rows");
            // A board element without size attributes falls back to 3 rows and 4 columns.
            int nbRows = rows != null ? int.Parse(rows.Value) : 3;
            XAttribute columns = xmlNode.Attribute("columns");
            int nbColumns = columns != null ? int.Parse(columns.Value) : 4;
            board = new Board(nbRows, nbColumns);
            board.ReadXml(xmlNode);
            board.CreateMesh(false);
            board.CreateOutline();
            // panningLimit is still unset at this point when resuming; InitAfterLoad sets it again
            // after computing it.
            board.PanningLimit = panningLimit;
            board.BoardPosition = -cameraPosition;
            board.LoadContent(contentMgr);
        }

        private void ReadBrowser(XElement xmlNode)
        {
            leftBrowser = new PieceBrowser(board);
            leftBrowser.NavigationBarVisible = false;
            leftBrowser.LoadContent(contentMgr);
            leftBrowser.ReadXml(xmlNode);
        }

        /// <summary>
        /// Initializes the game after a reading from an XML file.
        /// Allocates all the objects that require some properties read from the XML file
        /// and loaded from the LoadContent method
        /// </summary>
        private void InitAfterLoad()
        {
            /// Reload the photo and deduce its orientation
            photo = Renderer.Instance.LoadTexture(contentMgr, photoFile, ".jpg");
            horizontalPhoto = photo.Width >= photo.Height;

            /// Set new photo for in game menu (might have changed)
            inGameMenuParams[0] = photo;

            /// Set new photo to board, where both visible and hidden (when kbd ctrl is pressed) photo are used
            boardEffect.Texture = photo;
            board3dEffect.Texture = photo;

            /// Zoom accordingly to piece size
            boardZoom = 256f / pieceSize;
            targetCameraPosition = cameraPosition;
            targetCameraPosition.Z = CameraFullHeight().Z * 1.4f; // Never initial position
            /// Panning limit is based on screen resolution, photo orientation and zoom level
            if (horizontalPhoto)
            {
                panningLimit.Y = 3.8653f * boardZoom;
                panningLimit.X = (6f - 2f * .31735f * Renderer.Instance.DeviceWidth / Renderer.Instance.DeviceHeight) * boardZoom;
                zoomOutLimit = 7.8f;
            }
            else
            {
                panningLimit.Y = 5.3653f * boardZoom;
                panningLimit.X = (4.5f - 2f * .31735f * Renderer.Instance.DeviceWidth / Renderer.Instance.DeviceHeight) * boardZoom;
                zoomOutLimit = 10.400001f;
            }

            /// New panning limit settings
            board.PanningLimit = panningLimit;

            /// Create board
            //
            float boardFactor = 1.5f * boardZoom;
            CreateBoard3d(boardFactor);

            /// Remake any special effect done on pieces that declare itself earlier in the save
            if (showMisplacedUses % 2 > 0) ShowMisplaced(false);
            if (showShapesUses % 2 > 0) ShowShapes(false);
        }

        #endregion

        #region Hints

        public void ShowMisplaced(bool incrementCount)
        {
            board.ShowMisplaced = !board.ShowMisplaced;
            if (incrementCount) showMisplacedUses++;
        }

        public void SortBorders(bool incrementCount)
        {
            leftBrowser.SortBorders();
            if (incrementCount) sortBordersUses++;
        }

        public void Reorientate(bool incrementCount)
        {
            leftBrowser.Reorientate();
            if (incrementCount) reorientateUses++;
        }

        public void ShowShapes(bool incrementCount)
        {
            board.ShowShapes = !board.ShowShapes;
            if (incrementCount) showShapesUses++;
        }

        public bool IsShowingShapes
        {
            get { return board.ShowShapes; }
        }

        public bool IsShowingMisplaced
        {
            get { return board.ShowMisplaced; }
        }
        #endregion

        #endregion
        #endregion

        #region HelpUsed
        /// <summary>
        /// Any use of any hint marks the time, which is then stored with the best times.
        /// </summary>
        private bool HelpUsed
        {
            get { return showMisplacedUses + sortBordersUses +
                    reorientateUses + showShapesUses > 0; }
        }
    
        #endregion
    }
}
