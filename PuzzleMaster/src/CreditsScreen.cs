/*
 * Shows the credits and offers a single icon that returns to the main menu. The screen holds the
 * game logo with a version line, a second logo in the lower right corner, role-and-name lines and
 * two centered thanks lines. Select loads the textures and fonts on each entry, and Draw lays
 * everything out from fractions of the device size, scaled against an 800-pixel-wide reference.
 * Back on the keyboard or B on a gamepad works like the icon, since both go through ClickIcon(0)
 * to GoToNextScreen.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using FairyEngine;

namespace PuzzleMaster
{
    public class CreditsScreen : IconsMenu, IGameScreen
    {
        /// <summary>
        /// Eight slots for the base menu. Only slot 0 holds an icon, the main-menu button that
        /// ClickIcon handles, and the rest are empty.
        /// </summary>
        private List<Photo> icons = new List<Photo>() 
            { new Photo("textures/mainmenu", null),
              null, null, null, null, null, null, null };

        private Texture2D gameLogo;
        private Texture2D companyLogo;

        private SpriteBatch spriteBatch;
        /// <summary>
        /// Draw reuses this for both logos, so each block sets every field again before drawing.
        /// </summary>
        private Rectangle logoRect;

        private SpriteFont font;
        private SpriteFont smallFont;
        private Color textColor;

        private bool backspaceKeyPressed;

        #region Implementation

        public override string Name
        {
            get { return "CreditsScreen"; }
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
            return true;
        }

        protected override bool IsIconEnabled(int icon)
        {
            return true;
        }

        public override void Select(object[] args)
        {
            base.Select(args);

            // Marks Back as held at the start of each visit. Update passes this flag by ref to
            // NoRepeatToggle together with the current Back/B state.
            backspaceKeyPressed = true;

            // Load the "company" logos
            gameLogo = Renderer.Instance.LoadTexture(contentMgr, "textures/jigsawlogo", ".png");
            companyLogo = Renderer.Instance.LoadTexture(contentMgr, "textures/fairyenginelogo", ".png");

            // One sprite batch serves every visit.
            if (spriteBatch == null)
                spriteBatch = Renderer.Instance.CreateSpriteBatch();

            font = Renderer.Instance.LoadFont(contentMgr, "fonts/wascoSansBold20");
            smallFont = Renderer.Instance.LoadFont(contentMgr, "fonts/wascoSansBold12");
            logoRect = new Rectangle();
            textColor = new Color(66, 30, 0);
        }

        protected override string BackgroundImageFile
        {
            get { return "textures/menubackground"; }
        }

        protected override string BackgroundImageExtension
        {
            get { return ".jpg"; }
        }

        protected override void ClickIcon(int icon)
        {
            switch (icon)
            {
                case 0:
                    // Main menu
                    GoToNextScreen();
                    break;
            }
        }

        /// <summary>
        /// ClickIcon ignores the returned screen and relies only on the Select call made here.
        /// </summary>
        public override IGameScreen GoToNextScreen()
        {
            return GameScreenManager.Instance.Select("MainMenu", null);
        }

        #endregion Implementation

        public override void Update(float deltaTime, KeyboardState kbState, GamePadState padState, TouchCollection touchState)
        {
            bool toggle = false;
            // Back and B both count. When NoRepeatToggle reports a press, the main-menu action
            // runs before base.Update handles this frame's input.
            if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Back) || padState.Buttons.B == ButtonState.Pressed,
                ref backspaceKeyPressed, ref toggle))
            {
                ClickIcon(0);
            }

            base.Update(deltaTime, kbState, padState, touchState);
        }

        public override void Draw()
        {
            base.Draw();

            spriteBatch.Begin(SpriteSortMode.Deferred,
                              BlendState.NonPremultiplied,
                              SamplerState.LinearClamp,
                              DepthStencilState.Default,
                              RasterizerState.CullNone);


            // ** Draw the game logo **
            float deviceScale = Renderer.Instance.DeviceWidth / 800f;

            // deviceScale is the device width over an 800-pixel reference, so it is 1 at 800 wide.
            // The game logo starts 5% in and 7% down and spans 90% of the width.
            logoRect.X = (int)(Renderer.Instance.DeviceWidth * .05f);
            logoRect.Y = (int)(Renderer.Instance.DeviceHeight * .07f);
            logoRect.Width = (int)(Renderer.Instance.DeviceWidth * .9f);
            // Keeps the logo's aspect ratio using integer math, multiplying before dividing. At
            // 800 pixels wide the logo is 720 wide, so a 1024x256 texture gives 720*256/1024 =
            // 180.
            logoRect.Height = logoRect.Width * gameLogo.Height / gameLogo.Width;

            spriteBatch.Draw(gameLogo, logoRect, Color.White);

            string versionText = "version 1.0";

            Vector2 msgPosition = Vector2.Zero;
            // Centers the version text at half the device width minus half its measured width,
            // scaled like the text itself. Its top sits at 90% of the logo height, so it overlaps
            // the lower part of the logo.
            msgPosition.X = Renderer.Instance.DeviceWidth * .5f - smallFont.MeasureString(versionText).X * .5f * deviceScale;
            msgPosition.Y = logoRect.Y + logoRect.Height * .9f;

            spriteBatch.DrawString(smallFont, versionText, msgPosition, textColor, 0f, Vector2.Zero,
                deviceScale, SpriteEffects.None, 0f);

            // ** Draw the companies logos and names **
            logoRect.Width = (int)(150f * deviceScale);
            logoRect.Height = (int)(150f * deviceScale);
            // X and Y subtract the size set just above, which puts the square's right and bottom
            // edges at 95% of the width and 90% of the height. On 800x480 that is a 150x150 square
            // at (610, 282).
            logoRect.X = (int)(Renderer.Instance.DeviceWidth * .95f) - logoRect.Width;
            logoRect.Y = (int)(Renderer.Instance.DeviceHeight * .9f) - logoRect.Height;

            spriteBatch.Draw(companyLogo, logoRect, Color.White);

            // ** Draw the credit lines **
            DrawCreditLine(.46f, "Programming -", " Alex Carter", deviceScale);
            DrawCreditLine(.54f, "Art -", " Jamie Rowe", deviceScale);
            DrawCreditLine(.62f, "Music -", " Sam Porter", deviceScale);
            DrawCreditLine(.7f, "Sound Effects -", " Chris Lane", deviceScale);
            DrawSpecialThanks(deviceScale);

            spriteBatch.End();
        }

        /// <summary>
        /// The role text ends exactly at the screen's center and the name starts there, so the pair
        /// meets on the center line. The names carry a leading space to leave a gap. yPos is a
        /// fraction of the device height, and the callers use 46%, 54%, 62% and 70%.
        /// </summary>
        private void DrawCreditLine(float yPos, string task, string person, float scale)
        {
            Vector2 textPosition = Vector2.Zero;
            textPosition.X = Renderer.Instance.DeviceWidth * .5f - font.MeasureString(task).X * scale;
            textPosition.Y = Renderer.Instance.DeviceHeight * yPos;

            spriteBatch.DrawString(font, task, textPosition, textColor, 0f, Vector2.Zero,
                scale, SpriteEffects.None, 0f);

            textPosition.X = Renderer.Instance.DeviceWidth * .5f;

            spriteBatch.DrawString(font, person, textPosition, textColor, 0f, Vector2.Zero,
                scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Two lines in the small font, each centered on its own measured width, at 84% and 88% of
        /// the height. They are drawn in black rather than textColor.
        /// </summary>
        private void DrawSpecialThanks(float scale)
        {
            string specialThanks = "Special Thanks: Pat Morgan, Robin Hale, Dana Brooks";

            Vector2 textPosition = Vector2.Zero;
            textPosition.X = Renderer.Instance.DeviceWidth * .5f - smallFont.MeasureString(specialThanks).X * .5f * scale;
            textPosition.Y = Renderer.Instance.DeviceHeight * .84f;

            spriteBatch.DrawString(smallFont, specialThanks, textPosition, Color.Black, 0f, Vector2.Zero,
                scale, SpriteEffects.None, 0f);

            specialThanks = "Casey Reid, Morgan Ellis-Grant, Taylor West";

            textPosition.X = Renderer.Instance.DeviceWidth * .5f - smallFont.MeasureString(specialThanks).X * .5f * scale;
            textPosition.Y = Renderer.Instance.DeviceHeight * .88f;

            spriteBatch.DrawString(smallFont, specialThanks, textPosition, Color.Black, 0f, Vector2.Zero,
                scale, SpriteEffects.None, 0f);
        }
    }
}
