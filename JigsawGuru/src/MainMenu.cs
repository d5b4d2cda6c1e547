/*
 * Drives the title menu: eight icons map to new game, load, best times, credits, settings,
 * controls, buy and quit. Each Select scans storage for saved-game and best-times files and caches
 * the results in enableLoadGame and enableBestTimes. IsIconEnabled reports them, and ClickIcon
 * checks them again before opening those screens. Select and Update both move the highlight off an
 * icon that has become disabled or hidden. Quit goes through a confirmation request whose callback
 * sets the manager's exit flag.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace JigsawGuru {
    public class MainMenu : IconsMenu, FairyEngine.IGameScreen {
        private const FairyEngine.Photo.Format iconFormat = FairyEngine.Photo.Format.FixedSizeFromFile;

        List<FairyEngine.Photo> icons;
        readonly string[] quitText = {
            "Are you sure",
            "you want to quit",
            "the game?"};

        public MainMenu() : base() {
            // Icon order is the index that IsIconVisible, IsIconEnabled, ClickIcon and Update
            // switch on.
            icons = new List<FairyEngine.Photo>() {
                new FairyEngine.Photo("textures/newgame", null, iconFormat),
                new FairyEngine.Photo("textures/load", null, iconFormat),
                new FairyEngine.Photo("textures/besttimes", null, iconFormat),
                new FairyEngine.Photo("textures/credits", null, iconFormat),
                new FairyEngine.Photo("textures/settings", null, iconFormat),
                new FairyEngine.Photo("textures/controls", null, iconFormat),
                new FairyEngine.Photo("textures/buy", null, iconFormat),
                new FairyEngine.Photo("textures/quit", null, iconFormat),
            }; 
        }

        #region IGameScreen Members implementation
        public override string Name {
            get { return "MainMenu"; }
        }
        #endregion IGameScreen Members implementation

        #region Overrides of base class (IconsMenu)
        protected override List<FairyEngine.Photo> InitializeIcons() {
            return icons;
        }

        protected override string BackgroundImageFile {
            get { return "textures/jigsaw"; }
        }

        protected override string BackgroundImageExtension {
            get { return ".jpg"; }
        }

        /// <summary>
        /// The buy icon (6) is shown only while the game runs in trial mode; every other icon is
        /// always visible.
        /// </summary>
        protected override bool IsIconVisible(int icon) {
            switch (icon) {
                case 6: return FairyEngine.GuideHelpers.IsTrialMode;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Icons 1 and 2 depend on the flags cached by the last Select, so they stay stale until
        /// the menu is selected again.
        /// </summary>
        protected override bool IsIconEnabled(int icon) {
            switch (icon) {
                case 1: return enableLoadGame;
                case 2: return enableBestTimes;
                default:
                    return true;
            } 
        }

        /// <summary>
        /// Screens are opened by the name string handed to the manager; PhotoMenu answers to
        /// "PhotoMenu", the name used for new game.
        /// </summary>
        protected override void ClickIcon(int icon) {
            switch (icon) {
                case 0: // new game
                    FairyEngine.GameScreenManager.Instance.Select("PhotoMenu", null);
                    break;
                case 1: // load game
                    // Clicking a disabled icon does nothing rather than opening an empty screen.
                    if (IsIconEnabled(1)) {
                        FairyEngine.GameScreenManager.Instance.Select("LoadMenu", null);
                    }
                    break;
                case 2: // times
                    if (IsIconEnabled(2)) {
                        FairyEngine.GameScreenManager.Instance.Select("TimeScreen", null);
                    }
                    break;
                case 3: // credits
                    FairyEngine.GameScreenManager.Instance.Select("CreditsScreen", null);
                    break;
                case 4: // settings
                    // Settings and controls receive this menu as their argument, while the other
                    // targets get null.
                    FairyEngine.GameScreenManager.Instance.Select("SettingsScreen", this);
                    break;
                case 5: // controls
                    FairyEngine.GameScreenManager.Instance.Select("ControlsScreen", this);
                    break;
                case 6: // buy game
                    // The trial check is repeated here because a click can arrive for the hidden
                    // icon before Update moves the highlight.
                    if (FairyEngine.GuideHelpers.IsTrialMode) {
                        FairyEngine.GuideHelpers.ShowMarketplace();
                    }
                    break;
                // Quitting only asks for confirmation; nothing exits until ExitConfirmed runs.
                case 7: // quit
                    // confirm
                    FairyEngine.GameScreenManager.Instance.RequestConfirmation(
                        quitText, null, null,
                        this.ExitConfirmed, this.ExitCancelled, null);
                    break;
            }
        }

        /// <summary>
        /// Setting ExitRequested is the whole exit action; the manager acts on the flag.
        /// </summary>
        private void ExitConfirmed(object[] userParams) {
            FairyEngine.GameScreenManager.Instance.ExitRequested = true;
        }

        /// <summary>
        /// Declining quit needs no work, and the menu stays as it was.
        /// </summary>
        private void ExitCancelled(object[] userParams) {
        }

        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager contentMgr) {
            base.LoadContent(contentMgr);
        }

        bool enableLoadGame;
        bool enableBestTimes;

        /// <summary>
        /// Storage is scanned on every selection so that saves or times created since the last
        /// visit enable their icons. Any exception from the scan counts as "no files".
        /// </summary>
        public override void Select(object[] args) {
            base.Select(args);
            
            try {
                var files = FairyEngine.Serializer.Instance.GetFiles(FairyEngine.ApplicationHelpers.ApplicationShortName, "*.info.xml");
                enableLoadGame = (files != null && files.Length > 0);
            }
            catch {
                enableLoadGame = false;
            }

            // Example: the player had load highlighted and then deleted the last save; the
            // highlight falls back to new game (0). The same check follows for best times (2).
            if (!enableLoadGame && CurrentIcon == 1) { // cannot load
                CurrentIcon = 0;
            }

            try {
                var files = FairyEngine.Serializer.Instance.GetFiles(FairyEngine.ApplicationHelpers.ApplicationShortName, "*.times.xml");
                enableBestTimes = (files != null && files.Length > 0);
            }
            catch {
                enableBestTimes = false;
            }

            if (!enableBestTimes && CurrentIcon == 2) { // cannot view best times
                CurrentIcon = 0;
            }
        }
        #endregion Overrides of base class (IconsMenu)

        #region Overrides of base class (GameScreen)
        /// <summary>
        /// Handle user input.
        /// </summary>
        /// <param name="deltaTime">Time since last frame.</param>
        /// <param name="kbState">Keyboard state.</param>
        /// <param name="padState">Gamepad state.</param>
        /// <param name="touchState">Touch state.</param>
        public override void Update(float deltaTime, KeyboardState kbState, GamePadState padState, TouchCollection touchState) {
            // Runs before the base update so the base never acts on the buy icon after trial mode
            // ends, for example after a purchase; the highlight moves to controls (5).
            if (CurrentIcon == 6 && !IsIconVisible(6)) {
                CurrentIcon = 5;
            }

            base.Update(deltaTime, kbState, padState, touchState);
        }
        #endregion Overrides of base class (GameScreen)

        /// <summary>
        /// Starts a support email whose second argument is built from the application's long name
        /// plus a fixed version suffix.
        /// </summary>
        public void ComposeEmail() {
            FairyEngine.EmailHelpers.ComposeEmail("support@studio.example", FairyEngine.ApplicationHelpers.ApplicationLongName + " 1.1");
        }
    }
}
