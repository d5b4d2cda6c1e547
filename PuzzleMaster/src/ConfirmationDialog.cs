using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using FairyEngine;
using Microsoft.Xna.Framework.Audio;

namespace PuzzleMaster
{
    /// <summary>
    /// Confirmation dialog. Displays a message with yes/no or OK buttons and manages user input.
    /// </summary>
    public class ConfirmationDialog : IConfirmationScreen
    {
        #region Dialog fields

        /// <summary>
        /// Spritebatch for all graphics work
        /// </summary>
        private SpriteBatch spriteBatch;

        /// <summary>
        /// Yes Texture2D
        /// </summary>
        private Texture2D yes;

        /// <summary>
        /// No Texture2D
        /// </summary>
        private Texture2D no;

        /// <summary>
        /// White Texture2D
        /// </summary>
        private Texture2D white;

        /// <summary>
        /// OK Texture2D
        /// </summary>
        private Texture2D ok;

        /// <summary>
        /// Location of the dialog on-screen
        /// </summary>
        private Rectangle dlgRect;

        /// <summary>
        /// Yes icon location and size
        /// </summary>
        private Rectangle yesRect;

        /// <summary>
        /// No icon location and size
        /// </summary>
        private Rectangle noRect;

        /// <summary>
        /// Dialog tint color
        /// </summary>
        private Color dlgColor;

        /// <summary>
        /// Font that will be used to display dialog text
        /// </summary>
        private SpriteFont font;

        /// <summary>
        /// Menu background image
        /// </summary>
        private Texture2D background;

        /// <summary>
        /// Color for dialog text display
        /// </summary>
        private Color textColor;

        /// <summary>
        /// The menu item currently selected
        /// </summary>
        private int currentIcon;

        /// <summary>
        /// Key-repeat state for the left input
        /// </summary>
        bool leftKeyPressed;

        /// <summary>
        /// Key-repeat state for the right input
        /// </summary>
        bool rightKeyPressed;

        /// <summary>
        /// Key-repeat state for the select input
        /// </summary>
        bool spaceKeyPressed;

        /// <summary>
        /// Saves state of the mouse from the previous update
        /// </summary>
        MouseState oldMouseState;

        /// <summary>
        /// Overall result of the dialog
        /// </summary>
        private ConfirmationResult result;

        /// <summary>
        /// True if the "No" button is visible
        /// </summary>
        private bool showNo;

        #endregion

        #region Preview display only

        /// <summary>
        /// Display text
        /// </summary>
        private string[] text1;

        /// <summary>
        /// Photo that's a candidate for previewing
        /// </summary>
        private Photo photo;

        /// <summary>
        /// Description text
        /// </summary>
        private string[] text2;

        #endregion

        #region XNA objects and data

        private Rectangle spriteRect;
        private Matrix projection;
        private DualTextureEffect dualFx;
        private VertexPositionDualTexture[] dualVtx;
        GestureType saveEnabledGestures;
        SoundEffect tapSound;

        #endregion

        #region Initialization

        /// <summary>
        /// Initialize quantities used in the dialog
        /// </summary>
        public void Initialize()
        {
            int width = Renderer.Instance.DeviceWidth, height = Renderer.Instance.DeviceHeight;
            float frac = 0.0f;
            // With frac at 0 the dialog covers the whole device. A fraction f would inset each
            // side by f of the screen size.
            dlgRect = new Rectangle((int)(width * frac), (int)(height * frac), 
                (int)(width * (1.0f - frac * 2.0f)), (int)(height * (1.0f - frac * 2.0f)));
            dlgColor = new Color(0.0f, 0.0f, 0.0f, 0.9f);
            textColor = new Color(66, 30, 0);
            yesRect = ButtonHelper.IconRect((int)ButtonHelper.iconNames.checkmark);
            noRect = ButtonHelper.IconRect((int)ButtonHelper.iconNames.longarrow);
            // Projection for the photo preview
            spriteRect = new Rectangle();
            // The Y axis here points up, unlike SpriteBatch screen space, so a rectangle's Y is
            // its distance from the bottom edge of the screen.
            projection = Matrix.CreateOrthographicOffCenter(0.0f, Renderer.Instance.DeviceWidth,
                0.0f, Renderer.Instance.DeviceHeight, 0.0f, 1.0f);
        }

        /// <summary>
        /// Loads the graphics content of the dialog
        /// </summary>
        /// <param name="contentMgr">The XNA content manager instance for the game</param>
        public void LoadContent(ContentManager contentMgr)
        {
            spriteBatch = Renderer.Instance.CreateSpriteBatch();
           // Load a font
            font = Renderer.Instance.LoadFont(contentMgr, "fonts/wascoSansBold20");
            background = Renderer.Instance.LoadTexture(contentMgr, "textures/menubackground", ".jpg");
            yes = Renderer.Instance.LoadTexture(contentMgr, "textures/yes");
            no = Renderer.Instance.LoadTexture(contentMgr, "textures/no");
            white = Renderer.Instance.LoadTexture(contentMgr, "textures/white");
            ok = Renderer.Instance.LoadTexture(contentMgr, "textures/ok");
            tapSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/short_tap");
            // Load the picture shader
            dualFx = Renderer.Instance.CreateDualTextureEffect("confirmationEffect");
            dualFx.Alpha = 1.0f;
            // This halves the diffuse colour. The second texture is plain white (set in
            // DrawPhoto).
            dualFx.DiffuseColor = Vector3.One * 0.5f;
            dualFx.VertexColorEnabled = false;
            this.dualVtx = new VertexPositionDualTexture[]
                {
                    new VertexPositionDualTexture(Vector3.Zero, Vector2.UnitY),
                    new VertexPositionDualTexture(Vector3.Zero, Vector2.UnitX + Vector2.UnitY),
                    new VertexPositionDualTexture(Vector3.Zero, Vector2.Zero),
                    new VertexPositionDualTexture(Vector3.Zero, Vector2.UnitX)
                };
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Reset initializes portions of the dialog that can be changed.  Because the dialog display is
        /// refreshed each frame, this is, in effect, the dialog setup.
        /// </summary>
        public void Reset(string[] text1, Photo photo, string[] text2, bool showNo)
        {
            // The caller's gesture set is saved and touch is narrowed to taps while the dialog is
            // up. ClickIcon puts the saved set back once an answer is chosen, so Reset and a
            // choice are expected to come in pairs.
            saveEnabledGestures = MultitouchHelpers.Instance.EnabledGestures;
            MultitouchHelpers.Instance.EnabledGestures = GestureType.Tap;
            this.text1 = text1;
            this.photo = photo;
            this.text2 = text2;
            this.showNo = showNo;
            // Both directions and select start out marked as held, so a key or button still down
            // when the dialog opens is not read as a fresh press.
            leftKeyPressed = rightKeyPressed = true;
            spaceKeyPressed = true;
            // With two buttons the highlight starts on "No" (index 1). With only OK shown it
            // starts on index 0, the single button.
            this.currentIcon = showNo ? 1 : 0;
            result = ConfirmationResult.Unknown;
            this.yesRect = ButtonHelper.IconRect((int)ButtonHelper.iconNames.checkmark);
        }

        /// <summary>
        /// Handles the dialog input from moment to moment
        /// </summary>
        /// <param name="deltaTime">Elapsed time since the last call to Update</param>
        public void Update(float deltaTime, KeyboardState kbState,
            GamePadState padState, TouchCollection touchState)
        {
            bool down = false;

            // Look for key presses
            if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Left) || padState.ThumbSticks.Left.X < -0.5f,
                ref this.leftKeyPressed, ref down))
            {
                this.MoveCurrentIcon(-1);
            }
            if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Right) || padState.ThumbSticks.Left.X > 0.5f,
                ref this.rightKeyPressed, ref down))
            {
                this.MoveCurrentIcon(1);
            }
            if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Space) || padState.Buttons.A == ButtonState.Pressed,
                ref this.spaceKeyPressed, ref down))
            {
                this.ClickIcon(currentIcon);
            }

            MouseState mouseState = Mouse.GetState();
            // If the left button was released this frame, run the icon select logic
            if (mouseState.LeftButton == ButtonState.Released && this.oldMouseState.LeftButton == ButtonState.Pressed)
            {
                Vector2 position = Vector2.Zero;
                position.X = mouseState.X;
                position.Y = mouseState.Y;
                this.UseIcon(position);
            }
            // Save current mouse state
            this.oldMouseState = mouseState;
        }

        /// <summary>
        /// Something tapped at a position.  Start action if a menu item was tapped
        /// </summary>
        /// <param name="position">the tap position</param>
        private void UseIcon(Vector2 position)
        {
            int tapped = this.TappedIcon(position);
            // If the index is -1 then no icon was tapped
            if (tapped >= 0)
            {
                // Only the mouse path plays the tap sound. Keyboard and gamepad selections are
                // silent.
                tapSound.Play();
                this.currentIcon = tapped;
                this.ClickIcon(currentIcon);
            }
        }

        /// <summary>
        /// Change the current icon among the possible values
        /// </summary>
        /// <param name="delta">left or right</param>
        private void MoveCurrentIcon(int delta)
        {
            // Only move when both icons are shown
            if (this.showNo)
            {
                // Adding 2 before the modulo keeps the value non-negative, so moving left from 0
                // wraps to 1: (0 - 1 + 2) % 2 = 1.
                currentIcon = ((currentIcon + delta) + 2) % 2;
            }
        }

        /// <summary>
        /// Return the icon index that is tapped by position on-screen
        /// </summary>
        /// <param name="position">the input position</param>
        /// <returns>The icon index, -1 if not found</returns>
        private int TappedIcon(Vector2 position)
        {
            int index = -1;
            int x = (int)position.X, y = (int)position.Y;
            // "Yes"/OK is tested first, so a point inside both rectangles counts as index 0. The
            // "No" rectangle is only hit-tested while it is drawn.
            if (this.yesRect.Contains(x, y))
            {
                index = 0;
            }
            else if (this.showNo && this.noRect.Contains(x, y))
            {
                index = 1;
            }
            return index;
        }

        /// <summary>
        /// Process a selected menu item index
        /// </summary>
        /// <param name="index">the menu item selected</param>
        private void ClickIcon(int index)
        {
            // Any other index leaves the result as Unknown and the gestures unchanged.
            switch (index)
            {
                case 0:
                    // Yes
                    MultitouchHelpers.Instance.EnabledGestures = saveEnabledGestures;
                    this.result = ConfirmationResult.Yes;
                    break;
                case 1:
                    // No
                    MultitouchHelpers.Instance.EnabledGestures = saveEnabledGestures;
                    this.result = ConfirmationResult.No;
                    break;
            }
        }

        /// <summary>
        /// Render the menu items using the sprites that were loaded
        /// in LoadContent
        /// </summary>
        public void Draw()
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);

            // Render the background menu image
            spriteBatch.Draw(background, dlgRect, Color.White);

            // Without a photo and description the dialog is plain centred text. Otherwise text1
            // goes above the preview and text2 below it.
            if (this.photo == null && this.text2 == null)
            {
                DrawText(this.text1, TextPosition.Middle);
            }
            else
            {
                // The photo is drawn with a custom effect outside the sprite batch, and
                // DrawPhotoDescription opens its own batch. This batch has to be ended first
                // because batches cannot be nested, and it is reopened afterwards for the text and
                // buttons.
                spriteBatch.End();
                DrawPhoto();
                DrawPhotoDescription();
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                    SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);
                DrawText(this.text1, TextPosition.Top);
                DrawText(this.text2, TextPosition.Bottom);
            }

            if (showNo)
            {
                spriteBatch.Draw(yes, yesRect, this.currentIcon == 0 ? Color.Gold : Color.White);
                spriteBatch.Draw(no, noRect, this.currentIcon == 1 ? Color.Gold : Color.White);
            }
            else
            {
                // OK shares the "Yes" rectangle and index 0, so it reports ConfirmationResult.Yes.
                spriteBatch.Draw(ok, yesRect, this.currentIcon == 0 ? Color.Gold : Color.White);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Display text items
        /// </summary>
        /// <param name="text">collection of strings to display in the dialog</param>
        /// <param name="position">vertical placement of the text block</param>
        private void DrawText(string[] text, TextPosition position)
        {
            for (int i = 0; i < text.Length; ++i)
            {
                Vector2 mSize = font.MeasureString(text[i]);
                Vector2 loc = Vector2.Zero;
                loc.X = (Renderer.Instance.DeviceWidth - mSize.X) / 2.0f;
                switch (position)
                {
                    case TextPosition.Middle:
                        // This spreads the lines around the screen centre. With 3 lines, Length/2
                        // = 1, so lines sit at -2, -1 and 0 line heights from the middle.
                        loc.Y = Renderer.Instance.DeviceHeight * 0.5f + (i - 1 - text.Length / 2) * mSize.Y;
                        break;
                    case TextPosition.Top:
                        // The block starts at 7% of the height and grows downward line by line.
                        loc.Y = Renderer.Instance.DeviceHeight * (0.07f) + i*mSize.Y;
                        break;
                    case TextPosition.Bottom:
                        // The block ends at 93% of the height. The last line (i = Length - 1) sits
                        // one line height above that mark.
                        loc.Y = Renderer.Instance.DeviceHeight * 0.93f - (text.Length - i)*mSize.Y;
                        break;
                }
                spriteBatch.DrawString(font, text[i], loc, this.textColor);
            }
        }

        /// <summary>
        /// Draw the photo thumbnail
        /// </summary>
        private void DrawPhoto()
        {
            bool horizontal = true;
            Texture2D texture = photo.Thumbnail;
            if (texture != null)
            {
                {
                    // A square image counts as horizontal.
                    horizontal = texture.Width >= texture.Height;
                    float scale = 1.0f;
                    spriteRect = this.ThumbnailRect(scale, horizontal);
                    // Strip order is (X,Y), (X+W,Y), (X,Y+H), (X+W,Y+H). With Y pointing up,
                    // texture row v=0 lands at the top of the quad, so the image shows upright.
                    dualVtx[2].Position = spriteRect.X * Vector3.UnitX + (spriteRect.Y + spriteRect.Height) * Vector3.UnitY;
                    dualVtx[0].Position = spriteRect.X * Vector3.UnitX + spriteRect.Y * Vector3.UnitY;
                    dualVtx[1].Position = (spriteRect.X + spriteRect.Width) * Vector3.UnitX + spriteRect.Y * Vector3.UnitY;
                    dualVtx[3].Position = (spriteRect.X + spriteRect.Width) * Vector3.UnitX + (spriteRect.Y + spriteRect.Height) * Vector3.UnitY;
                    dualFx.Parameters["WorldViewProj"].SetValue(projection);
                    dualFx.Texture = texture;
                    dualFx.Texture2 = white;
                    Renderer.Instance.Wireframe = false;
                    // Two triangles make the quad from four strip vertices.
                    Renderer.Instance.DrawUserPrimitives(PrimitiveType.TriangleStrip, dualVtx, 2, dualFx);
                }
            }
        }

        /// <summary>
        /// Thumbnail display rectangle based on device dimensions and image aspect ratio
        /// </summary>
        /// <param name="scale">The scale factor for this section</param>
        /// <param name="horizontal">true if the aspect ratio is horizontal (width 4/3*height)</param>
        /// <returns>Rectangle left of the display center</returns>
        Rectangle ThumbnailRect(float scale, bool horizontal)
        {
            Rectangle r = Rectangle.Empty;
            const int longSide = 4, shortSide = 3;
            if (horizontal)
            {
                r.Height = (int)(Renderer.Instance.DeviceHeight * 0.4f * scale);
                // This gives a 4:3 landscape box. At a device height of 480, the height is 192 and
                // the width is 256.
                r.Width = r.Height * longSide / shortSide;
                // The right edge sits at 40% of the width, so the thumbnail lies left of the
                // centre.
                r.X = (int)(Renderer.Instance.DeviceWidth * 0.4f - r.Width);
                // Centred vertically on the screen.
                r.Y = (int)(Renderer.Instance.DeviceHeight * 0.5f - r.Height / 2);
            }
            else
            {
                // The portrait box uses the same short side (40% of the height) as its width, and
                // is 4/3 as tall.
                r.Width = (int)(Renderer.Instance.DeviceHeight * 0.4f * scale);
                r.Height = r.Width * longSide / shortSide;
                r.X = (int)(Renderer.Instance.DeviceWidth * 0.4f - r.Width);
                r.Y = (int)(Renderer.Instance.DeviceHeight * 0.5f - r.Height / 2);
            }
            return r;
        }

        /// <summary>
        /// Draw picture title and description
        /// </summary>
        private void DrawPhotoDescription()
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);
            // Get the title and description
            string title = photo.Title;
            string[] desc = photo.Description;
            // Configure for drawing text
            float ySpacing = font.MeasureString("A").Y * 0.8f;
            Vector2 pos = Vector2.Zero;
            // This centres title plus description vertically. There are Length + 1 rows, each 0.8
            // of a glyph height apart.
            pos.Y = Renderer.Instance.DeviceHeight * 0.5f - 0.5f * ((desc.Length + 1) * ySpacing);
            Vector2 sizeVector = font.MeasureString(title);
            foreach (string s in desc)
            {
                if (s != null)
                {
                    Vector2 size = font.MeasureString(s);
                    // The title measure is kept unless a non-null description line is wider. The
                    // width of the widest line feeds the horizontal centring below.
                    if (size.X > sizeVector.X)
                    {
                        sizeVector = size;
                    }
                }
            }
            // Each row is centred on the same column near 65% of the width. Its own width is
            // scaled by 0.8 to match the draw scale.
            pos.X = Renderer.Instance.DeviceWidth * 0.65f + sizeVector.X * 0.5f - font.MeasureString(title).X * 0.5f * 0.8f;
            spriteBatch.DrawString(font, title, pos, textColor, 0.0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0.0f);
            foreach (string s in desc)
            {
                pos.Y += ySpacing;
                // A null line is left blank.
                if (s == null)
                    continue;
                pos.X = Renderer.Instance.DeviceWidth * 0.65f + sizeVector.X * 0.5f - font.MeasureString(s).X * 0.5f * 0.8f;
                spriteBatch.DrawString(font, s, pos, textColor, 0.0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0.0f);
            }
            spriteBatch.End();
        }

        #endregion

        #region IConfirmationScreen Members

        /// <summary>
        /// Overall result of the dialog
        /// </summary>
        public ConfirmationResult Result
        {
            // This stays Unknown after Reset until a button is chosen.
            get { return result; }
        }

        #endregion

        /// <summary>
        /// Options for text display
        /// </summary>
        enum TextPosition
        {
            Top, Middle, Bottom
        }
    }
}
