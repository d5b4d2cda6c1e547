/*
 * Shows a full-screen modal prompt with either Yes and No buttons or a single OK button,
 * optionally with a photo thumbnail and its title and description lines. Reset must run before
 * each showing: it stores the text, photo and button mode, saves the touch panel's enabled
 * gestures and narrows them to taps, and sets Result to Unknown. Initialize and LoadContent build
 * the layout rectangles, projection, textures, sounds and the dual-texture effect that Draw and
 * DrawPhoto use later. Update turns keyboard, gamepad and mouse-release input into a chosen icon,
 * and choosing one sets Result to Yes or No and restores the saved gestures, so the caller can
 * poll Result.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

using FairyEngine;

namespace JigsawGuru
{
    // A simple, transparent message dialog.
    public class ConfirmationDialog : IConfirmationScreen
    {
        #region Constructor, Properties and Fields

        // This is a scale factor for the spritefont used to
        // suit the device resolution.
        private float deviceScale = 1f;

        // Renderer stuff.
        private SpriteBatch spriteBatch;
        private Texture2D yes;
        private Texture2D no;
        private Texture2D white;
        /// <summary>
        /// Drawn at yesRect in place of the yes texture when showNo is false.
        /// </summary>
        private Texture2D ok;
        private Rectangle dlgRect; // The rectangle of the dialog
        private Rectangle yesRect; // The position rectangle of each button
        private Rectangle noRect;  // Ditto
        private Color dlgColor;
        private SpriteFont font;
        private Texture2D background;
        private Color textColor;
        private Color safeAreColor;

        // Keep track of input.
        private int currentIcon;
        /// <summary>
        /// Each flag is passed by ref to InputHelpers.NoRepeatToggle together with the current key
        /// state on every Update; Reset starts all three at true so that, per its own comment,
        /// input is not taken straight away.
        /// </summary>
        private bool leftKeyPressed;
        private bool rightKeyPressed;
        private bool spaceKeyPressed;
        /// <summary>
        /// The mouse state from the previous Update; a click counts when the left button was
        /// Pressed here and is Released now.
        /// </summary>
        private MouseState oldMouseState;
        /// <summary>
        /// Stays Unknown from Reset until ClickIcon sets Yes or No.
        /// </summary>
        private ConfirmationResult result;
        private bool showNo;

        // The dialog's text.
        private string[] text1;
        /// <summary>
        /// Drawn at the bottom of the screen; when both this and photo are null, text1 is centred
        /// instead.
        /// </summary>
        private string[] text2;

        // Display a photo.
        private Photo photo;

        // Renderer for photo.
        private Rectangle spriteRect;
        private Matrix projection;
        private DualTextureEffect dualFx;
        private VertexPositionDualTexture[] dualVtx;

        // Sounds.
        private SoundEffect tapSound;
        private SoundEffect selectSound;

        // Accessors
        /// <summary>
        /// Get the result of the confirmation.
        /// </summary>
        public ConfirmationResult Result
        {
            get { return result; }
        }

        /// <summary>
        /// The gestures enabled before Reset narrowed them to taps; ClickIcon writes them back when
        /// the dialog is answered.
        /// </summary>
        private GestureType saveEnabledGestures;

        // Where a block of text is placed on the screen.
        private enum TextPosition
        {
            Top,
            Middle,
            Bottom
        }

        #endregion

        #region Reset and Initialize

        /// <summary>
        /// Reset the dialog.
        /// </summary>
        /// <param name="text1">The text to display.</param>
        /// <param name="showNo">Set this to true if you want 
        /// the user to be able to cancel the action.</param>
        public void Reset(string[] text1, Photo photo, string[] text2, bool showNo)
        {
            // Take control of the stupid device's touch panel.
            saveEnabledGestures = MultitouchHelpers.Instance.EnabledGestures;
            MultitouchHelpers.Instance.EnabledGestures = GestureType.Tap;

            // Remember the text.
            this.text1 = text1;
            this.photo = photo;
            this.text2 = text2;
            this.showNo = showNo;

            // Don't allow input straight-away.
            leftKeyPressed = rightKeyPressed = true;
            spaceKeyPressed = true;

            // Index 0 is Yes (or OK) and 1 is No; without a No button the only choice is 0.
            currentIcon = showNo ? 1 : 0; // Choose No by default when there's a choice.
            result = ConfirmationResult.Unknown;

            // This used for positioning.
            yesRect = ButtonHelper.IconRect(0);

            // Text is scaled relative to an 800-pixel-wide device, e.g. a 1280-wide screen gives
            // 1.6 and a 480-wide one 0.6.
            deviceScale = Renderer.Instance.DeviceWidth / 800f;
        }

        public void Initialize()
        {
            int screenWidth = Renderer.Instance.DeviceWidth;
            int screenHeight = Renderer.Instance.DeviceHeight;
            // With scale 0 the dialog rectangle fills the whole device; scale 0.1 on 800x480 would
            // give X 80, Y 48, width 640 and height 384.
            float scale = 0.0f;
            dlgRect = new Rectangle(
                (int)(screenWidth * scale), // X
                (int)(screenHeight * scale), // Y
                (int)(screenWidth * (1.0f - scale * 2.0f)), // Width
                (int)(screenHeight * (1.0f - scale * 2.0f))); // Height
            dlgColor = new Color(0f, 0f, 0f, 0.9f);
            textColor = new Color(66, 30, 0);
            safeAreColor = new Color(1f, 0f, 0f, 0.5f);

            // This used for positioning.
            yesRect = ButtonHelper.IconRect(0);
            // Icon slot 7 holds No; TappedIcon and Draw only use this rectangle when showNo is
            // true.
            noRect = ButtonHelper.IconRect(7);

            spriteRect = new Rectangle();
            // Maps pixel coordinates to clip space with y growing downward, so DrawPhoto can place
            // vertices directly in screen pixels; the bottom edge uses FullHeight rather than
            // DeviceHeight.
            projection = Matrix.CreateOrthographicOffCenter(
                0,
                Renderer.Instance.DeviceWidth,
                Renderer.Instance.FullHeight,
                0,
                0, 1.0f);
        }

        public void LoadContent(ContentManager contentMgr)
        {
            spriteBatch = Renderer.Instance.CreateSpriteBatch();
            font = Renderer.Instance.LoadFont(contentMgr, "fonts/wascoSansBold20");
            background = Renderer.Instance.LoadTexture(contentMgr, "textures/menubackground",".jpg");
            yes = Renderer.Instance.LoadTexture(contentMgr, "textures/yes", ".png");
            no = Renderer.Instance.LoadTexture(contentMgr, "textures/no", ".png");
            white = Renderer.Instance.LoadTexture(contentMgr, "textures/white");
            ok = Renderer.Instance.LoadTexture(contentMgr, "textures/ok", ".png");

            tapSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/short_tap");
            selectSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/select");

            // Set up for dual-texturing the photo.
            dualFx = Renderer.Instance.CreateDualTextureEffect("confirmationEffect");
            dualFx.Alpha = 1.0f;
            dualFx.DiffuseColor = Vector3.One * 0.5f;
            dualFx.VertexColorEnabled = false;
            dualVtx = new VertexPositionDualTexture[4];
            // Texture coordinates are fixed here in triangle-strip order bottom-left,
            // bottom-right, top-left, top-right; DrawPhoto fills in only the positions each frame.
            dualVtx[0] = new VertexPositionDualTexture(Vector3.Zero, Vector2.UnitY);
            dualVtx[1] = new VertexPositionDualTexture(Vector3.Zero, Vector2.UnitX + Vector2.UnitY);
            dualVtx[2] = new VertexPositionDualTexture(Vector3.Zero, Vector2.Zero);
            dualVtx[3] = new VertexPositionDualTexture(Vector3.Zero, Vector2.UnitX);
        }
        #endregion

        #region Update, Action/Selection and Draw Methods

        /// <summary>
        /// Handle the player's input on the dialog.
        /// </summary>
        public void Update(
            float deltaTime,
            KeyboardState kbState,
            GamePadState padState,
            TouchCollection touchState)
        {
            bool error = false;

            // Watch for movement left.
            if (InputHelpers.NoRepeatToggle(
                kbState.IsKeyDown(Keys.Left) ||
                    padState.ThumbSticks.Left.X < -0.5f ||
                    padState.DPad.Left == ButtonState.Pressed,
                ref leftKeyPressed, ref error))
            {
                MoveCurrentIcon(-1);
            }

            // Watch for movement right.
            if (InputHelpers.NoRepeatToggle(
                kbState.IsKeyDown(Keys.Right) ||
                    padState.ThumbSticks.Left.X > 0.5f ||
                    padState.DPad.Right == ButtonState.Pressed,
                ref rightKeyPressed, ref error))
            {
                MoveCurrentIcon(1);
            }

            // Watch for input.
            if (InputHelpers.NoRepeatToggle(
                kbState.IsKeyDown(Keys.Space) ||
                    padState.Buttons.A == ButtonState.Pressed,
                ref spaceKeyPressed, ref error))
            {
                // Keyboard and pad presses go through the overridable PlayIconSound, whereas mouse
                // clicks in UseIcon play tapSound directly.
                PlayIconSound(currentIcon);
                ClickIcon(currentIcon);
            }

            MouseState mouseState = Mouse.GetState();
            // Acts on release rather than press, comparing with the state stored at the end of the
            // previous Update.
            if (mouseState.LeftButton == ButtonState.Released &&
                oldMouseState.LeftButton == ButtonState.Pressed)
            {
                Vector2 position = Vector2.Zero;
                position.X = mouseState.X;
                position.Y = mouseState.Y;
                UseIcon(position);
            }
            // Stored every frame so the next Update can see the release edge.
            oldMouseState = mouseState;
        }

        // Use this method as a way to play the button's sound
        // from derived classes: they can play different sounds 
        // for different buttons/behaviour.
        protected virtual void PlayIconSound(int icon)
        {
            tapSound.Play();
        }

        private void UseIcon(Vector2 position)
        {
            int icon = TappedIcon(position);
            // TappedIcon returns -1 when the click misses every button, and then nothing is
            // selected or played.
            if (icon >= 0)
            {
                tapSound.Play();
                currentIcon = icon;
                ClickIcon(currentIcon);
            }
        }

        private void MoveCurrentIcon(int delta)
        {
            if (showNo)
            {
                // Wraps between 0 and 1; adding 2 keeps the sum non-negative, e.g. from 0 with
                // delta -1 gives (0 - 1 + 2) % 2 = 1. With no No button the selection never moves.
                currentIcon = (currentIcon + delta + 2) % 2;
                selectSound.Play();
            }
        }

        private int TappedIcon(Vector2 position)
        {
            int x = (int)position.X;
            int y = (int)position.Y;
            // The yes rectangle also catches the OK button, since OK is drawn there; the No
            // rectangle is only tested while No is shown.
            if (yesRect.Contains(x, y))
            {
                return 0;
            }
            else if (showNo && noRect.Contains(x, y))
            {
                return 1;
            }
            return -1;
        }

        // Decide what to do when the player clicks each icon.
        private void ClickIcon(int icon)
        {
            // Any other icon value leaves result Unknown and the gestures unchanged.
            switch (icon)
            {

                case 0: // Yes
                    // Hand control of the stupid device back
                    MultitouchHelpers.Instance.EnabledGestures = saveEnabledGestures;
                    result = ConfirmationResult.Yes;
                    break;

                case 1: // No
                    // Hand control of the stupid device back
                    MultitouchHelpers.Instance.EnabledGestures = saveEnabledGestures;
                    result = ConfirmationResult.No;
                    break;
            }
        }

        /// <summary>
        /// Handle the drawing of the message.
        /// </summary>
        public void Draw()
        {
            // This screen is translucent, so it uses its own
            // Begin() and End() calls for the spriteBatch.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);

            // Draw the background.
            spriteBatch.Draw(background, dlgRect, Color.White);

            // Draw the message.
            if (photo == null && text2 == null)
            {
                DrawText(text1, TextPosition.Middle);
            }
            else
            {
                // The photo is drawn with its own effect through DrawUserPrimitives, so the sprite
                // batch is ended first; DrawPhotoDescription opens and closes its own batch, and
                // then the batch is restarted for the text and icons.
                spriteBatch.End();
                DrawPhoto();
                DrawPhotoDescription();
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                    SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);
                DrawText(text1, TextPosition.Top);
                DrawText(text2, TextPosition.Bottom);
            }

            // Draw the icons.
            if (showNo)
            {
                // Yes and no options available.
                spriteBatch.Draw(yes, yesRect, currentIcon == 0 
                    ? ButtonHelper.ActiveButtonColor : Color.White);

                // Draw the no icon.
                spriteBatch.Draw(no, noRect, currentIcon == 1 
                    ? ButtonHelper.ActiveButtonColor : Color.White);
            }
            else 
            {
                // Just an ok option. Shows up in the yes icon's 
                // position but uses the ok texture.
                spriteBatch.Draw(ok, yesRect, currentIcon == 0 
                    ? ButtonHelper.ActiveButtonColor : Color.White);
            }

            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);
            spriteBatch.End();
        }

        private void DrawText(string[] text, TextPosition position)
        {
            for (int i = 0; i < text.Length; i++)
            {
                // Measured at the same deviceScale used to draw, so the centring and line spacing
                // below match what appears on screen.
                Vector2 lineDimensions = font.MeasureString(text[i]) * deviceScale;
                Vector2 stringPosition = Vector2.Zero;
                stringPosition.X = (Renderer.Instance.DeviceWidth - lineDimensions.X) / 2;
                switch (position)
                {
                    case TextPosition.Top:
                        // Lines stack downward from 10% of the screen height.
                        stringPosition.Y = Renderer.Instance.DeviceHeight * 0.1f + i * lineDimensions.Y;
                        break;

                    case TextPosition.Middle:
                        // Centres the block around mid-height; e.g. three 30-pixel lines on a
                        // 480-high screen give offsets -2, -1 and 0 (text.Length / 2 is integer
                        // 1), so the lines start at 180, 210 and 240.
                        stringPosition.Y = Renderer.Instance.DeviceHeight * 0.5f + (i - 1 - (text.Length / 2)) * lineDimensions.Y;
                        break;   

                    case TextPosition.Bottom:
                        // The last line ends at 90% of the height; e.g. two 30-pixel lines on a
                        // 480-high screen start at 432 - 60 = 372 and 432 - 30 = 402.
                        stringPosition.Y = Renderer.Instance.DeviceHeight * 0.9f - (text.Length - i) * lineDimensions.Y;
                        break;

                }
                spriteBatch.DrawString(font, text[i], stringPosition, textColor,
                    0.0f, Vector2.Zero, deviceScale, SpriteEffects.None, 0.0f);
            }
        }

        private void DrawPhoto()
        {
            // Display the photo.
            bool isHorizontal = true;
            Texture2D tex = photo.Thumbnail;
            if (tex != null)
            {
                // Square thumbnails count as horizontal and take the landscape layout.
                isHorizontal = tex.Width >= tex.Height;
                float scale = 0.8F;
                spriteRect = ThumbnailRect(scale, isHorizontal);
                // Vertex order matches the texture coordinates set in LoadContent: index 0
                // bottom-left, 2 top-left, 3 top-right, 1 bottom-right.
                dualVtx[0].Position =
                    spriteRect.X * Vector3.UnitX +
                    (spriteRect.Y + spriteRect.Height) * Vector3.UnitY;
                dualVtx[2].Position =
                    spriteRect.X * Vector3.UnitX +
                    spriteRect.Y * Vector3.UnitY;
                dualVtx[3].Position =
                    (spriteRect.X + spriteRect.Width) * Vector3.UnitX +
                    spriteRect.Y * Vector3.UnitY;
                dualVtx[1].Position =
                    (spriteRect.X + spriteRect.Width) * Vector3.UnitX +
                    (spriteRect.Y + spriteRect.Height) * Vector3.UnitY;
                // Uses the pixel-space projection from Initialize, so the positions above are
                // screen pixels.
                dualFx.Parameters["WorldViewProj"].SetValue(projection);
                dualFx.Texture = tex;
                // The plain white texture is the second layer, so the photo shows through with its
                // own colours.
                dualFx.Texture2 = white;
                Renderer.Instance.Wireframe = false;
                // Four strip vertices make the two triangles of the thumbnail quad.
                Renderer.Instance.DrawUserPrimitives
                    <VertexPositionDualTexture>(
                    PrimitiveType.TriangleStrip,
                    dualVtx,
                    2,
                    dualFx);
            }
        }

        // Get the rectangle for a given tile.
        private Rectangle ThumbnailRect(float scale, bool horizontal)
        {
            Rectangle rect = Rectangle.Empty;

            if (horizontal)
            {
                // Landscape: height is 40% of the screen height times scale, and width is 4:3 of
                // that; e.g. 480 high at scale 0.8 gives height 153 and width 204, so X = 320 -
                // 204 = 116 and Y = 240 - 76 = 164, with the right edge at 40% of the width.
                rect.Height =
                    (int)(Renderer.Instance.DeviceHeight *
                    0.4f * scale);
                rect.Width = rect.Height * 4 / 3;

                rect.X = (int)(Renderer.Instance.DeviceWidth *
                    0.4f - rect.Width);
                rect.Y = (int)(Renderer.Instance.DeviceHeight *
                    0.5f - (rect.Height / 2));
            }
            else
            {
                // Portrait: width is taken from the screen height and height is 4:3 of that, so
                // the thumbnail is taller than wide; it keeps the same right edge and vertical
                // centring.
                rect.Width =
                    (int)(Renderer.Instance.DeviceHeight *
                    0.4f * scale);
                rect.Height = rect.Width * 4 / 3;

                rect.X = (int)(Renderer.Instance.DeviceWidth *
                    0.4f - rect.Width);
                rect.Y = (int)(Renderer.Instance.DeviceHeight *
                    0.5f - (rect.Height / 2));
            }
            return rect;
        }

        private void DrawPhotoDescription()
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);

            string title = photo.Title;
            string[] descriptions = photo.Description;
            // One line step is the height of "A" at the 0.8 draw scale used for the description
            // text.
            float lineHeight = font.MeasureString("A").Y * 0.8f * deviceScale;

            Vector2 stringPosition = Vector2.Zero;
            // Centres the title plus every description line, counting nulls, vertically around
            // mid-height.
            stringPosition.Y = Renderer.Instance.DeviceHeight * 0.5f - ((descriptions.Length + 1) * 0.5f) * lineHeight;

            // get a maximum line dimensions
            Vector2 maximum = font.MeasureString(title) * deviceScale;
            Vector2 dimensions;
            foreach (string description in descriptions)
            {
                if (description != null)
                {
                    dimensions = font.MeasureString(description) * deviceScale;
                    if (dimensions.X > maximum.X)
                        maximum = dimensions;
                }
            }

            // Each line is centred horizontally on DeviceWidth * 0.65 + maximum.X / 2, using half
            // of its own width at the 0.8 draw scale.
            stringPosition.X = Renderer.Instance.DeviceWidth * 0.65f + maximum.X * 0.5f
                        - (font.MeasureString(title).X * 0.5f * 0.8f) * deviceScale;

            spriteBatch.DrawString(font, title, stringPosition, textColor,
                    0.0f, Vector2.Zero, 0.8f * deviceScale, SpriteEffects.None, 0.0f);

            foreach (string item in descriptions)
            {
                // Y advances before the null check, so a null description leaves a blank line in
                // its place.
                stringPosition.Y = stringPosition.Y + lineHeight;
                if (item == null)
                    continue;
                stringPosition.X = Renderer.Instance.DeviceWidth * 0.65f + maximum.X * 0.5f
                            - (font.MeasureString(item).X * 0.5f * 0.8f) * deviceScale;
                spriteBatch.DrawString(font, item, stringPosition, textColor,
                        0.0f, Vector2.Zero, 0.8f * deviceScale, SpriteEffects.None, 0.0f);
            }

            spriteBatch.End();
        }

        #endregion
    }
}
