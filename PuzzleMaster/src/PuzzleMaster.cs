using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using FairyEngine;
using Microsoft.Xna.Framework.Media;

namespace PuzzleMaster
{
    public class PuzzleMaster : Game
    {
        // For the dimensions of the display
        private const int deviceWidth = 800;  // Pixels
        private const int deviceHeight = 480; // Pixels

        private GraphicsDeviceManager graphics;
        private GameScreenManager gameScreenManager;

        public PuzzleMaster()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            graphics.PreferredBackBufferWidth = deviceWidth;
            graphics.PreferredBackBufferHeight = deviceHeight;

            // Set again further down; both lines ask for vsync.
            graphics.SynchronizeWithVerticalRetrace = true;
            graphics.IsFullScreen = true;
            IsMouseVisible = true;

            // Gamer services must be registered before the trial check and the marketplace calls
            // can work.
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
            GuideHelpers.CheckTrialMode();

            // With variable time steps, screens must scale motion by the deltaTime passed to
            // Update.
            IsFixedTimeStep = false;            // run the game update loop as fast as possible
            graphics.SynchronizeWithVerticalRetrace = true;     // limit drawing to monitor refresh rate
        }

        void Game_Activated(object sender, EventArgs e)
        {
            GuideHelpers.CheckTrialMode();
        }

        protected override void Initialize()
        {
            Renderer.Instance.Initialize(graphics.GraphicsDevice);
            Serializer.Instance.Initialize(this);

            SoundPlayer.Instance.Initialize();
            SoundPlayer.Instance.SetSongNames(
                new string [] { "music/track5-final", 
                                "music/track4-final",
                                "music/track2-final" } );

            // Set the various parameters with the latest saved.
            Settings settings = new Settings();
            // Bad or missing settings are ignored and the sound player keeps its defaults.
            try
            {
                settings.Load();
                SoundPlayer.Instance.MusicVolume = settings.MusicVolume;
                SoundPlayer.Instance.SfxVolume = settings.SfxVolume;
            }
            catch
            { }

            // Screens are registered by their Name strings, which Select looks up later, e.g.
            // "InGameMenu".
            gameScreenManager = GameScreenManager.Instance;
            gameScreenManager.Add(new MainMenu());
            gameScreenManager.Add(new PhotoMenu());
            gameScreenManager.Add(new PieceMenu());
            gameScreenManager.Add(new PuzzleScreen());
            gameScreenManager.Add(new InGameMenu());
            gameScreenManager.Add(new LoadMenu());
            gameScreenManager.Add(new HelpMenu());
            gameScreenManager.Add(new TimeScreen());
            gameScreenManager.Add(new CreditsScreen());
            gameScreenManager.Add(new SettingsScreen());
            gameScreenManager.ConfirmationDlg = new ConfirmationDialog();

            gameScreenManager.Initialize();

            base.Initialize();
        }

        protected override void LoadContent()
        {
            Renderer.Instance.LoadDefaultEffects(Content);
            gameScreenManager.LoadContent(Content);
            // Comes back to where the last run ended, or to the main menu when nothing was saved.
            gameScreenManager.LoadState();

            SoundPlayer.Instance.PlayFirstSong(Content, false);
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // While the system guide is open or the app is in the background, input is not
            // handled, so game screens see no presses.
            if (Guide.IsVisible || !IsActive)
            {
                base.Update(gameTime);
                return;
            }

            // Checked every frame so a purchase made from the marketplace opens the full version
            // without a restart.
            GuideHelpers.CheckTrialMode();

            KeyboardState kbState = Keyboard.GetState();
            GamePadState padState = GamePad.GetState(PlayerIndex.One);
            TouchCollection touchState = TouchPanel.GetState();

            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Update the game screens for this iteration
            gameScreenManager.Update(deltaTime, kbState, padState, touchState);

            // A confirmed Quit, or Back on the main menu, asks to end the game. Other screens
            // keep Back for their own action.
            if (gameScreenManager.ExitRequested)
            {
                Exit();
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            gameScreenManager.Draw();
            base.Draw(gameTime);
        }

        protected override void OnExiting(object sender, EventArgs args)
        {
            // The state is saved so that the next start comes back to it.
            gameScreenManager.SaveState();
            base.OnExiting(sender, args);
        }
    }
}
