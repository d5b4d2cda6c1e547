/*
 * Pause menu shown over a running puzzle. It draws the menu background, the base menu's background
 * image and icons, and an elapsed-time line, and it routes icon clicks to resume, save, help,
 * settings, the store page or the main menu. Select takes the background texture, the puzzle
 * screen and the elapsed time from its argument array. Saving checks for an existing save and
 * reads its info file to build a thumbnail for the overwrite prompt, then reports success or
 * failure in a second dialog. Leaving for the main menu and overwriting both wait for a
 * confirmation whose callbacks do the work.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using FairyEngine;
using System.IO;
using System.Xml.Linq;

namespace PuzzleMaster
{
    public class InGameMenu : IconsMenu, IGameScreen
    {
        /// <summary>
        /// Eight slots indexed by the button constants below. Slots 4 and 5 stay empty.
        /// </summary>
        private List<Photo> icons = new List<Photo>() 
            { new Photo("textures/resume", null), 
              new Photo("textures/save", null),
              new Photo("textures/help", null), 
              new Photo("textures/settings", null), 
              null, 
              null, 
              new Photo("textures/buy", null), 
              new Photo("textures/mainmenu", null) };

        private const int ResumeButton = 0;
        private const int SaveButton = 1;
        private const int HelpButton = 2;
        private const int OptionsButton = 3;
        /// <summary>
        /// The constants skip 4 and 5, matching the empty icon slots.
        /// </summary>
        private const int BuyButton = 6;
        private const int MainMenuButton = 7;

        private PuzzleScreen puzzleScreen;

        private readonly string[] mainMenuText = { "Any unsaved progress", "will be lost.",
                                                 "Are you sure", "you want to go back", 
                                                 "to the main menu?"};

        private readonly string[] savedText = new string [] { "Game saved" };
        private readonly string[] saveFailedText = new string[] { "An error occurred", "while saving the game.", 
                                                                  "Make sure there is", "some free space", "on your phone." };
        private readonly string[] overwriteText = new string[] { "There is already", "a saved game", "for this picture.", 
                                                                 "Are you sure", "you want to overwrite it?" };
        private readonly string[] overwriteText1 = new string[] { "There is already a saved game", "for this picture:" };
        private readonly string[] overwriteText2 = new string[] { "Are you sure", "you want to overwrite it?" };

        private string chrono;
        private SpriteFont font;
        private Rectangle timeRect;
        private SpriteBatch spriteBatch;
        private Texture2D white;
        private Color timeBkgdColor;
        private Color textColor;

        private Texture2D menuBackground;

        private SavedGameInfo savedGameInfo;

        public InGameMenu() : base()
        { }

        #region Implementation

        public override string Name
        {
            get { return "InGameMenu"; }
        }

        protected override string BigTitle
        {
            get { return null; }
        }

        protected override string SmallTitle
        {
            get { return null; }
        }

        protected override float TitlePositionY
        {
            get { return 0f; }
        }

        protected override List<Photo> InitializeIcons()
        {
            return icons;
        }

        protected override bool IsIconVisible(int icon)
        {
            switch (icon)
            {
                case BuyButton:
                    // The buy icon is shown only in trial mode.
                    return GuideHelpers.IsTrialMode;

                default:
                    return true;
            }
        }

        protected override bool IsIconEnabled(int icon)
        {
            return true;
        }

        public override void Select(object[] args)
        {
            base.Select(args);

            // Each argument is optional by position: [0] the background texture, [1] the puzzle
            // screen, [2] the elapsed time. A null array or a short one keeps whatever earlier
            // visits stored, and an argument of the wrong type becomes null through as.
            if (args != null)
            {
                if (args.Length >= 1)
                {
                    BackgroundImage = args[0] as Texture2D;
                }
                if (args.Length >= 2)
                {
                    puzzleScreen = args[1] as PuzzleScreen;
                }
                if (args.Length >= 3)
                {
                    // args[2] is turned into text by concatenation, so any object works, and a
                    // null gives just the label.
                    chrono = "Elapsed Time: " + args[2];
                }
            }

            font = Renderer.Instance.LoadFont(contentMgr, "fonts/wascoSansBold20");

            timeRect = new Rectangle(0, 0,
                                     Renderer.Instance.DeviceWidth,
                                     Renderer.Instance.DeviceHeight);

            spriteBatch = Renderer.Instance.CreateSpriteBatch();

            white = Renderer.Instance.LoadTexture(contentMgr, "textures/white");
            timeBkgdColor = new Color(.2f, .2f, .2f, .75f);
            textColor = new Color(66, 30, 0);

            menuBackground = Renderer.Instance.LoadTexture(contentMgr, "textures/menubackground", ".jpg");
        }

        protected override string BackgroundImageFile
        {
            // Null because the background image is set from Select's arguments instead of a file.
            get { return null; }
        }

        protected override string BackgroundImageExtension
        {
            get { return null; }
        }

        protected override void ClickIcon(int icon)
        {
            switch (icon)
            {
                case ResumeButton:
                    // Resume puzzle
                    GameScreenManager.Instance.Select("PuzzleScreen", null);
                    break;

                // Only saves when Select supplied a puzzle screen; otherwise the click does
                // nothing.
                case SaveButton:
                    // Save puzzle
                    if (puzzleScreen != null)
                    {
                        SaveGame();
                    }
                    break;

                case HelpButton:
                    // Help
                    GoToNextScreen();
                    break;

                case OptionsButton:
                    // Options
                    GameScreenManager.Instance.Select("SettingsScreen", this);
                    break;

                // Trial mode is checked again at click time, because it is rechecked every update
                // and can change after the icon was laid out.
                case BuyButton:
                    // How to buy
                    if (GuideHelpers.IsTrialMode)
                    {
                        GuideHelpers.ShowMarketplace();
                    }
                    break;

                // Nothing happens until the dialog answers. MainMenuConfirmed leaves for the main
                // menu, and MainMenuCancelled does nothing.
                case MainMenuButton:
                    // Main menu
                    GameScreenManager.Instance.RequestConfirmation(
                        mainMenuText, null, null, MainMenuConfirmed, MainMenuCancelled);
                    break;
            }
        }

        public override IGameScreen GoToNextScreen()
        {
            // Passes the puzzle screen on, so the help menu receives it as its argument.
            return GameScreenManager.Instance.Select("HelpMenu", puzzleScreen);
        }

        public override IGameScreen GoToNextScreen(string nextScreen)
        {
            // The state restore reopens the settings over this menu, as the settings icon does.
            return GameScreenManager.Instance.Select(nextScreen, this);
        }

        /// <summary>
        /// There are three paths. With no save yet, it writes at once. If a save exists and its
        /// info file yields a photo, the prompt shows that thumbnail between two text blocks;
        /// otherwise the prompt is text only. Any exception from reading the info file skips the
        /// prompt and overwrites directly.
        /// </summary>
        private void SaveGame()
        {
            if (puzzleScreen.SaveGameExists())
            {
                // There is already a saved game. Prompt the user before overwriting it.
                savedGameInfo = null;

                // savedGameInfo is cleared just before this, so a value from an earlier attempt is
                // not reused when the callback finds no puzzle element. The info file name is the
                // photo file name plus .info.xml.
                string saveInfoFileName = puzzleScreen.PhotoFileName() + ".info.xml";

                try
                {
                    Serializer.Instance.Load("JigsawGuru", saveInfoFileName, LoadSavedGameInfo);
                }
                catch
                {
                    // something wrong with the file, just overwrite it then...
                    OverwriteConfirmed(null);
                    return;
                }

                Photo photo = savedGameInfo != null ? savedGameInfo.CreatePhoto() : null;

                if (photo != null)
                {
                    // Screenshot names drop the photos/ prefix and add .shot. The existence check
                    // adds .jpg, while LoadScreenshot gets the name without it.
                    string screenshotFileName = savedGameInfo.PhotoName.Replace("photos/", "") + ".shot";

                    if (Serializer.Instance.FileExists("JigsawGuru", screenshotFileName + ".jpg"))
                    {
                        // Try loading this screenshot, falling back to the photo itself.
                        try
                        {
                            // If the screenshot fails to load, the code falls back to loading the
                            // photo itself for the thumbnail.
                            photo.LoadScreenshot(screenshotFileName, Photo.Format.External);
                        }
                        catch
                        {
                            photo.Load(contentMgr);
                        }
                    }
                    else
                    {
                        // Use the "actual" photo as thumbnail
                        photo.Load(contentMgr);
                    }
                    GameScreenManager.Instance.RequestConfirmation(
                        overwriteText1, photo, overwriteText2, OverwriteConfirmed, OverwriteCancelled);
                }
                else
                {
                    GameScreenManager.Instance.RequestConfirmation(
                        overwriteText, null, null, OverwriteConfirmed, OverwriteCancelled);
                }
            }
            else
            {
                // No saved game, save directly
                OverwriteConfirmed(null);
            }
        }

        /// <summary>
        /// Only a root element named puzzle is read, and break stops after the first match. Any
        /// other root leaves savedGameInfo null, which sends SaveGame to the text-only prompt.
        /// </summary>
        private void LoadSavedGameInfo(Stream stream)
        {
            XDocument doc = XDocument.Load(stream);
            foreach (XElement element in doc.Elements("puzzle"))
            {
                savedGameInfo = new SavedGameInfo();
                savedGameInfo.LoadInfo(element);
                break;
            }
        }

        /// <summary>
        /// Also reached directly with null parameters. The save's result picks the message, and the
        /// follow-up dialog has only an OK callback, which does nothing.
        /// </summary>
        private void OverwriteConfirmed(object[] userParams)
        {
            bool ok = puzzleScreen.SaveGame();

            GameScreenManager.Instance.RequestConfirmation(ok ? savedText : saveFailedText,
                                                               null, null, SavedOk, null);
        }

        /// <summary>
        /// Declining writes nothing, so the existing save stays as it is.
        /// </summary>
        private void OverwriteCancelled(object[] userParams)
        { }

        private void SavedOk(object[] userParams)
        { }

        private void MainMenuConfirmed(object[] userParams)
        {
            // The puzzle is not saved here, so any progress not saved earlier is dropped.
            GameScreenManager.Instance.Select("MainMenu", null);
        }

        private void MainMenuCancelled(object[] userParams)
        { }

        public override void Update(float deltaTime, KeyboardState kbState, GamePadState padState, TouchCollection touchState)
        {
            base.Update(deltaTime, kbState, padState, touchState);
        }

        public override void Draw()
        {
            // Each frame starts from black with wireframe off and then draws in three passes: the
            // full-screen menu background, the base menu's image and icons, and the elapsed-time
            // text on top.
            Renderer.Instance.Clear(Color.Black);
            Renderer.Instance.Wireframe = false;

            // timeRect is scratch space. It is reset here to the whole screen for the background
            // and overwritten later for the time text.
            timeRect.X = 0;
            timeRect.Y = 0;
            timeRect.Width = Renderer.Instance.DeviceWidth;
            timeRect.Height = Renderer.Instance.DeviceHeight;

            // Draw the background image
            spriteBatch.Begin(SpriteSortMode.Deferred,
                              BlendState.NonPremultiplied,
                              SamplerState.LinearClamp,
                              DepthStencilState.None,
                              RasterizerState.CullNone);

            spriteBatch.Draw(menuBackground, timeRect, Color.White);

            spriteBatch.End();

            // Draw the background image + icons
            DrawInternal();

            // Draw time elapsed.
            spriteBatch.Begin(SpriteSortMode.Deferred,
                              BlendState.NonPremultiplied,
                              SamplerState.LinearClamp,
                              DepthStencilState.None,
                              RasterizerState.CullNone);

            float textScale = 1.0f;
            // Scaled against an 800-pixel reference width: the scale is 1 at 800 wide and 1.6 at
            // 1280.
            float deviceScale = Renderer.Instance.DeviceWidth / 800f;

            Vector2 textSize = font.MeasureString(chrono);
            timeRect.X = 0;
            timeRect.Y = 0;
            timeRect.Width = Renderer.Instance.DeviceWidth;
            timeRect.Height = (int)(textSize.Y * deviceScale * textScale);

            Vector2 msgPlace = Vector2.Zero;
            // Centers the text at half the screen width minus half the scaled text width, 7% down
            // from the top.
            msgPlace.X = Renderer.Instance.DeviceWidth * .5f - textSize.X * textScale * deviceScale * .5f;
            msgPlace.Y = Renderer.Instance.DeviceHeight * .07f;

            spriteBatch.DrawString(font, chrono, msgPlace, textColor, 0f, Vector2.Zero,
                deviceScale * textScale, SpriteEffects.None, 0f);

            spriteBatch.End();
        }

        /// <summary>
        /// The image area is 64% of the height tall, starts 18% down and is centered across, with a
        /// 3:4 shape when upright or 4:3 when horizontal. On 800x480 horizontal, Y=86, height=307,
        /// width=307*4/3=409 and X=400-204=196; the upright shape gives width 230 and X=285.
        /// </summary>
        protected override Rectangle BackgroundRect(bool horizontal)
        {
            Rectangle rect = Rectangle.Empty;

            rect.Y = (int)(Renderer.Instance.DeviceHeight * .18f);
                        rect.Height = (int)(Renderer.Instance.DeviceHeight * .64f);

            if (!horizontal) 
            { rect.Width = rect.Height * 3 / 4; }
            else
            { rect.Width = rect.Height * 4 / 3; }
            
            rect.X = Renderer.Instance.DeviceWidth / 2 - rect.Width / 2;

            return rect;
        }

        #endregion Implementation
    }
}
