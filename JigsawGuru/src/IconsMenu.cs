/*
 * Base for menu screens that show photo thumbnails as icons, move a highlight between them and act
 * on the chosen one. A subclass supplies the icon list, the background image, the visibility and
 * enabled tests, and the click handler. Initialize builds the list, LoadContent loads each icon
 * with fonts and textures, and Select loads the background and sounds. Update steps the highlight
 * with left and right input and activates an icon on Space, the A button or a mouse release. Draw
 * paints the background, the icons and up to two titles in one sprite batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyEngine;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Xml;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;

namespace JigsawGuru
{
    public abstract class IconsMenu : GameScreen, IGameScreen
    {
        private const float defaultDeviceWidth = 800;
        /// <summary>
        /// Element and attribute names written by SaveState.
        /// </summary>
        private const string screenName = "screen";
        private const string nameName = "name";

        private SpriteBatch spriteBatch;
        private Rectangle backgroundRect;
        private Texture2D backgroundImage;
        private Texture2D white;
        private SpriteFont smallFont;
        private Color titleBkgdColor;

        /// <summary>
        /// Slots may hold null. A null slot is never drawn, is skipped by the arrow keys and is
        /// ignored by a click.
        /// </summary>
        private List<Photo> icons;
        /// <summary>
        /// Index of the highlighted icon. MoveCurrentIcon keeps it within 0..icons.Count-1, and
        /// subclasses may set it through CurrentIcon.
        /// </summary>
        private int currentIcon;
        /// <summary>
        /// Remembered states that Update passes by ref to InputHelpers.NoRepeatToggle, one per
        /// action, so each action keeps its own press history.
        /// </summary>
        private bool leftKeyPressed, rightKeyPressed, spaceKeyPressed;
        /// <summary>
        /// Mouse state from the previous frame; a click counts when a press is followed by a
        /// release.
        /// </summary>
        private MouseState oldMouseState;

        SoundEffect tapSound, errorSound, selectSound;

        protected Texture2D BackgroundImage { set { backgroundImage = value; } }
        protected int CurrentIcon { get { return currentIcon; } set { currentIcon = value; } }

        protected abstract List<Photo> InitializeIcons();

        protected abstract string BackgroundImageFile { get; }
        protected abstract string BackgroundImageExtension { get; }

        /// <summary>
        /// The titles drawn over the icons, the small one below the big one; none when null.
        /// </summary>
        protected virtual string BigTitle { get { return null; } }
        protected virtual string SmallTitle { get { return null; } }

        /// <summary>
        /// Gets the top of the titles, as a fraction of the screen height.
        /// </summary>
        protected virtual float TitlePositionY { get { return 0f; } }

        protected abstract void ClickIcon(int icon);
        protected abstract bool IsIconVisible(int icon);
        protected abstract bool IsIconEnabled(int icon);

        public virtual void Select(object[] args)
        {
            MultitouchHelpers.Instance.EnabledGestures = GestureType.Tap;
            // Resets the remembered key states handed to NoRepeatToggle, so the first reading on
            // this screen starts from pressed.
            leftKeyPressed = rightKeyPressed = true;
            spaceKeyPressed = true;
            LoadExtraContent();
        }

        /// <summary>
        /// Loads the background only when a subclass names one, and a null extension picks the
        /// LoadTexture overload without one. The three sounds are always loaded here, and Update
        /// and UseIcon play them, so this has to run before any input is handled.
        /// </summary>
        private void LoadExtraContent()
        {
            string baseName = BackgroundImageFile;
            if (baseName != null)
            {
                string ext = BackgroundImageExtension;
                if (ext == null)
                {
                    backgroundImage = Renderer.Instance.LoadTexture(contentMgr, baseName);
                }
                else
                {
                    backgroundImage = Renderer.Instance.LoadTexture(contentMgr, baseName, ext);
                }
            }

            tapSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/short_tap");
            selectSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/select");
            errorSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/error");
        }

        public virtual void Unselect()
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            // LoadContent iterates this list, so Initialize has to run first.
            icons = InitializeIcons();
        }

        public override void LoadContent(ContentManager contentMgr)
        {
            base.LoadContent(contentMgr);
            // Null slots are skipped and stay empty placeholders.
            foreach (Photo icon in icons)
            {
                if (icon != null)
                {
                    icon.Load(contentMgr);
                }
            }

            spriteBatch = Renderer.Instance.CreateSpriteBatch();
            // Full-screen starting rect; DrawInternal replaces it each frame whenever a background
            // image exists.
            backgroundRect = new Rectangle( 0, 0, 
                Renderer.Instance.DeviceWidth, Renderer.Instance.DeviceHeight);

            smallFont = Renderer.Instance.LoadFont(contentMgr, "fonts/wascoSansBold20");
            white = Renderer.Instance.LoadTexture(contentMgr, "textures/white");
            // White at 0.85 alpha, passed as the fill color behind each title.
            titleBkgdColor = new Color(1f, 1f, 1f, 0.85f);
        }

        /// <summary>
        /// Steps the highlight by delta with wraparound until it lands on a non-null, visible and
        /// enabled icon, or comes back to where it began. Adding icons.Count keeps the dividend
        /// non-negative for delta -1: with 5 icons and current 0, (0 - 1 + 5) % 5 = 4. The list
        /// must hold at least one icon. The select sound plays only when the highlight actually
        /// moved.
        /// </summary>
        private void MoveCurrentIcon(int delta)
        {
            int saveIcon = currentIcon;
            do
            {
                currentIcon = (currentIcon + delta + icons.Count) % icons.Count;
            } 
            while (currentIcon != saveIcon &&
                (icons[currentIcon] == null || !IsIconVisible(currentIcon) || !IsIconEnabled(currentIcon)));

            if(currentIcon != saveIcon)
            {
                selectSound.Play();
            }            
        }

        public override void Update(float deltaTime, KeyboardState kbState, GamePadState padState, TouchCollection touchState)
        {
            base.Update(deltaTime, kbState, padState, touchState);
            // Passed by ref to all three toggles below.
            bool noRepeat = false;

            // Left arrow, the left thumbstick pushed past half, and D-pad left all count as the
            // same input.
            if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Left) ||
                padState.ThumbSticks.Left.X < -0.5f || padState.DPad.Left == ButtonState.Pressed,
                ref leftKeyPressed, ref noRepeat))
            {
                MoveCurrentIcon(-1);
            }

            if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Right) ||
                padState.ThumbSticks.Left.X > 0.5f || padState.DPad.Right == ButtonState.Pressed,
                ref rightKeyPressed, ref noRepeat))
            {
                MoveCurrentIcon(1);
            }

            if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Space) ||
                padState.Buttons.A == ButtonState.Pressed,
                ref spaceKeyPressed, ref noRepeat))
            {
                // A disabled icon does nothing, as with the mouse.
                if (IsIconEnabled(currentIcon))
                {
                    PlayIconSound(currentIcon);
                    ClickIcon(currentIcon);
                }
            }

            MouseState mouseState = Mouse.GetState();
            // Acts on the release edge: the button was down last frame and is up now, so one click
            // fires once.
            if (mouseState.LeftButton == ButtonState.Released && oldMouseState.LeftButton == ButtonState.Pressed)
            {
                Vector2 newPosition = Vector2.Zero;
                newPosition.X = mouseState.X;
                newPosition.Y = mouseState.Y;
                UseIcon(newPosition);
            }
            // Stored every frame so the edge test always compares consecutive frames.
            oldMouseState = mouseState;
        }

        /// <summary>
        /// Turns a click position into an icon index and runs the same sound and click steps as the
        /// keyboard path. The highlight moves to the clicked icon before ClickIcon sees it.
        /// </summary>
        protected virtual void UseIcon(Vector2 position)
        {
            int icon = TappedIcon(position);
            // A hit on an empty slot or a hidden icon is ignored without sound. A hit on a
            // disabled icon plays the error sound.
            if (icon >= 0 && icons[icon] != null && IsIconVisible(icon))
            {
                if (IsIconEnabled(icon))
                {
                    PlayIconSound(icon);
                    currentIcon = icon;
                    ClickIcon(currentIcon);                    
                }
                else
                {
                    errorSound.Play();
                }
            }
        }

        /// <summary>
        /// Virtual hook for the activation sound; the base plays the tap only for enabled icons.
        /// </summary>
        protected virtual void PlayIconSound(int icon)
        {
            if(IsIconEnabled(icon))
            {
                tapSound.Play();
            }
        }

        public override void Draw()
        {
            Renderer.Instance.Clear(Color.Black);
            DrawInternal();
        }

        protected void DrawInternal()
        {
            Renderer.Instance.Wireframe = false;
            // NonPremultiplied blending lets the 0.85 alpha of titleBkgdColor draw as
            // translucency.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                SamplerState.LinearClamp, DepthStencilState.Default,
                RasterizerState.CullNone);
            if (backgroundImage != null)
            {
                // Recomputed every frame from the image's shape, so a background set through
                // BackgroundImage gets its own layout.
                backgroundRect = BackgroundRect(backgroundImage.Width >= backgroundImage.Height);
                spriteBatch.Draw(backgroundImage, backgroundRect, Color.White);
            }            

            DrawIcons();
            DrawTitles();

            spriteBatch.End();

            // The base screen draws after the batch has ended.
            base.Draw();
        }

        /// <summary>
        /// A landscape or square image fills the whole screen. A portrait image keeps the full
        /// height and takes a 3:4 width, centered. On an 800x480 device the width is 480*3/4 = 360
        /// and X is (800-360)/2 = 220.
        /// </summary>
        protected virtual Rectangle BackgroundRect(bool horizontal)
        {
            Rectangle rect = Rectangle.Empty;
            if (horizontal)
            {
                rect.X = 0;
                rect.Y = 0;
                rect.Width = Renderer.Instance.DeviceWidth;
                rect.Height = Renderer.Instance.DeviceHeight;
            }
            else
            {
                rect.Height = Renderer.Instance.DeviceHeight;
                rect.Width = (rect.Height * 3) / 4;
                rect.X = (Renderer.Instance.DeviceWidth - rect.Width) / 2;
                rect.Y = 0;
            }

            return rect;
        }

        public abstract string Name { get; }

        /// <summary>
        /// Writes only this screen's Name in a screen element after whatever the base writes; no
        /// icon state is saved.
        /// </summary>
        public override void SaveState(XmlWriter writer)
        {
            base.SaveState(writer);
            writer.WriteStartElement(screenName);
            writer.WriteAttributeString(nameName, Name);
            writer.WriteEndElement();
        }

        public override void LoadState(XElement xmlNode)
        {
        }

        /// <summary>
        /// Draws BigTitle and then SmallTitle, stacked down from TitlePositionY, and skips a null
        /// title without leaving a gap. Each step is one font line as a fraction of the screen
        /// height: a line spacing of 30 on a 480-pixel screen moves y by 0.0625.
        /// </summary>
        private void DrawTitles()
        {
            float y = TitlePositionY;
            foreach (string title in new string[] { BigTitle, SmallTitle })
            {
                if (title != null)
                {
                    Renderer.Instance.DrawCenteredScaledTitle(spriteBatch, smallFont, title, y, Color.Black,
                        white, titleBkgdColor, defaultDeviceWidth);
                    y += smallFont.LineSpacing / (float)Renderer.Instance.DeviceHeight;
                }
            }
        }

        /// <summary>
        /// Skips hidden, null and thumbnail-less slots. Shrinking each rect by one pixel per side
        /// leaves a two-pixel gap between icons whose rects touch. The highlight color takes
        /// precedence over the enabled or disabled tint, so a highlighted disabled icon is not
        /// grayed.
        /// </summary>
        private void DrawIcons()
        {
            for (int i = 0; i < icons.Count; i++)
            {
                if (IsIconVisible(i) && icons[i] != null && icons[i].Thumbnail != null)
                {
                    Rectangle rect = IconRect(i);
                    rect.Inflate(-1, -1);
                    spriteBatch.Draw(icons[i].Thumbnail, rect, currentIcon == i ? ButtonHelper.ActiveButtonColor :
                        IsIconEnabled(i) ? Color.White : Color.Gray);
                }
            }
        }

        private Rectangle IconRect(int index)
        {
            return ButtonHelper.IconRect(index);
        }

        /// <summary>
        /// Returns the first slot whose rect contains the point, or -1 when none does. Hidden and
        /// null slots can be hit too; UseIcon filters them out.
        /// </summary>
        private int TappedIcon(Vector2 position)
        {
            int x = (int)position.X;
            int y = (int)position.Y;
            for (int i = 0; i < icons.Count; i++)
            {
                if (IconRect(i).Contains(x, y))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
