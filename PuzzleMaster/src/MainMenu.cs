/*
 * Drives the title screen, whose eight icons lead to a new game, saved games, best times, credits,
 * settings, a support mail, the store and quitting. On each Select it scans storage for saved-game
 * and best-time files and enables those two icons only when such files exist, moving the highlight
 * off an icon it has just disabled. ClickIcon routes each slot to another screen by name through
 * GameScreenManager, rechecking the enabled and trial-mode rules before acting. Update treats the
 * gamepad Back button as a request to exit.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FairyEngine;
using Microsoft.Xna.Framework.Input.Touch;
using System.Collections.Generic;
namespace PuzzleMaster
{
    public class MainMenu : IconsMenu, IGameScreen
    {
        private List<Photo> icons;
        /// <summary>
        /// Three lines shown in the quit confirmation dialog.
        /// </summary>
        private readonly string[] quitText = { "Are you sure", "you want to quit", "the application?" };

        /// <summary>
        /// Set from the storage scan in Select and read by IsIconEnabled and ClickIcon; both flags
        /// are false until the first Select.
        /// </summary>
        private bool enableLoadGame;
        private bool enableBestTimes;
        private bool backPressed;
        

        public MainMenu() : base()
        {
            // Slot order is the index used by IsIconVisible, IsIconEnabled and ClickIcon; slot 6
            // is the store icon and slot 7 quits.
            icons = new List<Photo>
            {
                new Photo("textures/newgame", null, Photo.Format.NoModify),
                new Photo("textures/load", null, Photo.Format.NoModify),
                new Photo("textures/besttimes", null, Photo.Format.NoModify),
                new Photo("textures/credits", null, Photo.Format.NoModify),
                new Photo("textures/settings", null, Photo.Format.NoModify),
                new Photo("textures/support", null, Photo.Format.NoModify),
                new Photo("textures/buy", null, Photo.Format.NoModify),
                new Photo("textures/quit", null, Photo.Format.NoModify)
            };
        }
        
        public override string Name
        {
            get { return "MainMenu"; }
        }

        protected override string BigTitle
        {
            get 
            {
                return null;
            }
        }

        protected override string SmallTitle
        {
            get 
            {
                return null;
            }
        }

        protected override float TitlePositionY
        {
            get { return 0.2f; }
        }

        protected override List<Photo> InitializeIcons()
        {
            return icons;
        }

        protected override string BackgroundImageFile
        {
            get { return "textures/jigsaw"; }
        }

        protected override string BackgroundImageExtension
        {
            get { return ".jpg"; }
        }

        protected override bool IsIconVisible(int icon)
        {
            switch (icon)
            {
                // The store icon is shown only in trial mode.
                case 6:
                    return GuideHelpers.IsTrialMode;

                default:
                    return true;
            }
        }

        protected override bool IsIconEnabled(int icon)
        {
            switch (icon)
            {
                // Slots 1 and 2 follow the file scan done in Select.
                case 1:
                    return enableLoadGame;

                case 2:
                    return enableBestTimes;

                default:
                    return true;
            }
        }

        protected override void ClickIcon(int icon)
        {
            switch (icon)
            {
                case 0:
                    GameScreenManager.Instance.Select("PhotoMenu");
                    break;
                case 1:
                    // The enabled check is repeated here so a click on a disabled icon does
                    // nothing.
                    if (IsIconEnabled(1))
                        GameScreenManager.Instance.Select("LoadMenu");
                    break;
                case 2:
                    if (IsIconEnabled(2))
                        GameScreenManager.Instance.Select("TimeScreen");
                    break;
                case 3:
                    GameScreenManager.Instance.Select("CreditsScreen");
                    break;
                 case 4:
                    // The settings screen receives this menu as its argument.
                    GameScreenManager.Instance.Select("SettingsScreen", this);
                    break;
                case 5:
                    ComposeEmail();
                    break;
                case 6:
                    // Trial mode is rechecked here as well as in IsIconVisible, so outside trial
                    // mode this click does nothing.
                    if (GuideHelpers.IsTrialMode)
                        GuideHelpers.ShowMarketplace();
                    break;
                case 7:
                    // Quitting waits for the confirmation dialog: ExitConfirmed sets
                    // ExitRequested, and ExitCancelled leaves the menu as it is.
                    GameScreenManager.Instance.RequestConfirmation(quitText, null, null,
                            ExitConfirmed, ExitCancelled);
                    break;
            }
        }

        private void ExitConfirmed(object[] userParams)
        {
            GameScreenManager.Instance.ExitRequested = true;
        }

        private void ExitCancelled(object[] userParams)
        {
            // Do nothing now
        }

        public override void LoadContent(ContentManager contentMgr)
        {
            base.LoadContent(contentMgr);
        }

        public override void Select(object[] args)
        {
            base.Select(args);
            // A Back still held from the screen that came back here does not end the game.
            backPressed = true;

            // Saved games are detected by any file matching *.info.xml in the game's storage
            // folder; a null result counts as none.
            string[] loadfiles = Serializer.Instance.GetFiles("JigsawGuru", "*.info.xml");
            enableLoadGame = (loadfiles != null && loadfiles.Length > 0);
            if (!enableLoadGame && CurrentIcon == 1) // Disable so move off if selected
                CurrentIcon = 0;

            // Best times use the same folder with *.times.xml files; for example, one times file
            // and no info files enables icon 2 and disables icon 1, and a highlight on icon 1
            // moves to 0.
            string[] timefiles = Serializer.Instance.GetFiles("JigsawGuru", "*.times.xml");
            enableBestTimes = (timefiles != null && timefiles.Length > 0);
            if (!enableBestTimes && CurrentIcon == 2) // Disable so move off if selected
                CurrentIcon = 0;
        }

        public override void Update(float deltaTime, KeyboardState kbState, GamePadState padState, TouchCollection touchState)
        {
            base.Update(deltaTime, kbState, padState, touchState);
            // Back on the main menu ends the game.
            bool toggled = false;
            // backPressed is passed by reference so its value carries from one frame to the next.
            if (InputHelpers.NoRepeatToggle(padState.Buttons.Back == ButtonState.Pressed, ref backPressed, ref toggled))
                GameScreenManager.Instance.ExitRequested = true;
        }

        public void ComposeEmail()
        {
            // Opens a support mail through EmailHelpers with a fixed recipient and subject.
            EmailHelpers.ComposeEmail("support@jigsawgame.example", "Jigsaw Guru 1.0");
        }
    }
}
