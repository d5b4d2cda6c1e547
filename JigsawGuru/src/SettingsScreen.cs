/*
 * Lets the player adjust sound-effect and music volume on two sliders using the mouse, a
 * thumbstick or the D-pad, hearing each change as it happens. Select records the starting volumes,
 * builds the sliders and stick indicator, and remembers the screen to return to from its first
 * argument. Each Update handles back input, mouse press-drag-release, stick row switching and
 * stick value changes. These all funnel through FreeDrag, which writes the slider value straight
 * into SoundPlayer, and DragComplete, which plays a test tap for the effects slider. The back icon
 * restores the starting volumes, the ok icon saves them through Settings, and both then leave via
 * GoToNextScreen.
 */
using System;
using System.Collections.Generic;
using FairyEngine;
using Format = FairyEngine.Photo.Format;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System.Xml;
using System.Xml.Linq;
using EasyStorage;

namespace JigsawGuru
{
    /// <summary>
    /// This screen implements the options menu.
    /// </summary>
    public class SettingsScreen : IconsMenu, IGameScreen
    {
        #region Constants

        private const Format iconFormat = Format.jpeg;

        #endregion

        #region Fields

        /// <summary>
        /// Slot 0 is the back icon and slot 7 ok, matching ClickIcon.
        /// </summary>
        private List<Photo> icons;
        /// <summary>
        /// Screen to return to, taken from Select's first argument; null means MainMenu.
        /// </summary>
        private IGameScreen parentScreen;
        private bool backspaceKeyPressed;
        private SpriteBatch spriteBatch;
        private SpriteFont bigFont;
        private SpriteFont smallFont;
        private Color textColor;
        /// <summary>
        /// Device width relative to an 800-pixel reference, used to scale all text.
        /// </summary>
        private float deviceScale;

        private Texture2D sliderHandle;
        private Texture2D sliderStrip;
        private Slider sfxVolume;
        private Slider musicVolume;
        /// <summary>
        /// Slider that stick and mouse input currently move; a mouse press that misses both sliders
        /// sets it to null, and right-stick X input then does nothing until the stick switches
        /// rows.
        /// </summary>
        private Slider selection;
        private SoundEffect testSound;
        /// <summary>
        /// Volumes at the moment Select ran, restored by the back icon because dragging changes
        /// SoundPlayer live.
        /// </summary>
        private float initialSfxVolume, initialMusicVolume;

        // Stick for options
        private Texture2D rightStick;
        /// <summary>
        /// Square indicator drawn to the left of the active slider row.
        /// </summary>
        private Rectangle stickRect;
        /// <summary>
        /// Toggle state passed to NoRepeatToggle for the up/down input, kept separate from the back
        /// key's state.
        /// </summary>
        private bool stickUpDown;
        /// <summary>
        /// 0 selects the effects row, 1 the music row; flipped with XOR and not reset in Select, so
        /// the screen reopens on the last chosen row.
        /// </summary>
        private int currentSetting;
        /// <summary>
        /// True when the right stick moved a value in the previous frame; on the first frame after
        /// it stops, DragComplete fires once.
        /// </summary>
        private bool padValueChangedLastFrame;

        // Mouse stuff
        private MouseState oldMouseState;
        /// <summary>
        /// Previous frame's mouse position, compared so FreeDrag runs only when the pointer
        /// actually moved.
        /// </summary>
        private Vector2 oldMousePosition;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of this screen.
        /// </summary>
        public override string Name
        {
            get { return "SettingsScreen"; }
        }

        /// <summary>
        /// Gets the name of the game screen to call when the select key is pressed.
        /// </summary>
        public override string ParentName
        {
            // Null when no parent screen was passed to Select.
            get { return (this.parentScreen != null) ? this.parentScreen.Name : null; }
        }

        #endregion

        #region Initialization

        public SettingsScreen()
        {
            this.icons = new List<Photo>
            {
                new Photo("textures/back", null, iconFormat),
                null,
                null,
                null,
                null,
                null,
                null,
                new Photo("textures/ok", null, iconFormat)
            };        
        }

        #endregion

        protected override List<Photo> InitializeIcons()
        {
            return this.icons;
        }

        protected override bool IsIconVisible(int icon)
        {
            return true;
        }

        protected override bool IsIconEnabled(int icon)
        {
            return true;
        }

        public override void Select(params object[] args)
        {
            base.Select(args);
            this.CurrentIcon = 7;

            // Sets the enabled touch gestures to drag and tap for this screen.
            MultitouchHelpers.Instance.EnabledGestures = GestureType.DragComplete | GestureType.FreeDrag | GestureType.Tap;
            // Primes the back-key toggle state that NoRepeatToggle reads in Update, before the
            // first frame runs.
            backspaceKeyPressed = true;

            this.parentScreen = null;
            if ((args != null) && (args.Length >= 1))
            {
                this.parentScreen = args[0] as IGameScreen;
            }

            this.spriteBatch = Renderer.Instance.CreateSpriteBatch();
            this.bigFont = Renderer.Instance.LoadFont(this.contentMgr, "fonts/wascoSansBold20");
            this.smallFont = Renderer.Instance.LoadFont(this.contentMgr, "fonts/wascoSansBold14");
            this.textColor = new Microsoft.Xna.Framework.Color(66, 30, 0);

            int deviceWidth = Renderer.Instance.DeviceWidth;
            int deviceHeight = Renderer.Instance.DeviceHeight;

            // E.g. a 1280-pixel-wide device gives 1.6, an 800-pixel one gives 1.0.
            this.deviceScale = deviceWidth / 800.0f;

            this.sliderHandle = Renderer.Instance.LoadTexture(this.contentMgr, "textures/slider", ".png");
            this.sliderStrip = Renderer.Instance.LoadTexture(contentMgr, "textures/sliderstrip");
            
            // Captured before the sliders are built so the back icon can undo live changes.
            this.initialSfxVolume = SoundPlayer.Instance.SfxVolume;
            this.initialMusicVolume = SoundPlayer.Instance.MusicVolume;

            // Sliders sit at 17% of the width and at 40% and 60% of the height; on 800x480 that is
            // (136, 192) and (136, 288).
            this.sfxVolume = new Slider("Sound Effects Volume", new Vector2(deviceWidth * 0.17f, deviceHeight * 0.4f), sliderStrip, sliderHandle, this.initialSfxVolume);
            this.musicVolume = new Slider("Music Volume", new Vector2(deviceWidth * 0.17f, deviceHeight * 0.6f), sliderStrip, sliderHandle, this.initialMusicVolume);

            // Load stick indicator
            this.rightStick = Renderer.Instance.LoadTexture(this.contentMgr, "textures/xboxrightstick", ".png");
            // The side is 4% of the width and X is 11%; the Y set here is overwritten on the next
            // line.
            this.stickRect = new Rectangle((int) (deviceWidth * 0.11f), (int) (deviceHeight * 0.4f - deviceWidth * 0.02f), (int) (deviceWidth * 0.04f), (int) (deviceWidth * 0.04f));
            // Centres the indicator on the active row by taking the row's Y minus half the side:
            // on 800x480 with currentSetting 0, 480*0.4 - 800*0.02 = 192 - 16 = 176, so the
            // 32-pixel square spans 176 to 208.
            this.stickRect.Y = (int) (Renderer.Instance.DeviceHeight * (0.4f + 0.2f * this.currentSetting) - Renderer.Instance.DeviceWidth * 0.02f);

            // Makes the stick-controlled slider match the remembered row.
            this.selection = (this.currentSetting == 0) ? sfxVolume : musicVolume;

            this.padValueChangedLastFrame = false;

            // Tap sound that DragComplete plays as a preview of the effects volume.
            this.testSound = SoundPlayer.Instance.LoadSound(this.contentMgr, "sounds/tap");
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
                // Return to main menu
                case 0:
                    // Undoes the live volume changes made while dragging before leaving.
                    SoundPlayer.Instance.SfxVolume = initialSfxVolume;
                    SoundPlayer.Instance.MusicVolume = initialMusicVolume;
                    GoToNextScreen();
                    break;
                case 7:
                    // No revert here, since SoundPlayer already holds the slider values from
                    // FreeDrag; SaveSettings persists them.
                    SaveSettings();
                    GoToNextScreen();
                    break;
            }
        }

        public override IGameScreen GoToNextScreen()
        {
            // Both branches pass null arguments to the next screen and return what
            // GameScreenManager.Select returns.
            if (this.parentScreen == null)
            {
                return GameScreenManager.Instance.Select("MainMenu", null);
            }

            return GameScreenManager.Instance.Select(this.parentScreen.Name, null);
        }

#region Update and Draw

        public override void Update(float deltaTime, KeyboardState kbState, GamePadState padState, TouchCollection touchState)
        {
            // Shared by both NoRepeatToggle calls within this frame and reset to false every
            // frame.
            bool avoidCrossWriting = false;

            // Backspace back to main menu handler
            if (InputHelpers.NoRepeatToggle((kbState.IsKeyDown(Keys.Back) || (padState.Buttons.B == ButtonState.Pressed)), ref this.backspaceKeyPressed, ref avoidCrossWriting))
            {
                // The Back key or B button acts like the back icon, so volumes are reverted too.
                this.ClickIcon(0);
            }

            // Handle mouse behaviors
            MouseState mouseState = Mouse.GetState();
            Vector2 currentPosition = Vector2.Zero;
            currentPosition.X = mouseState.X;
            currentPosition.Y = mouseState.Y;

            // Mouse input outside the device area is ignored, though the stored old state below
            // still updates every frame.
            if ((mouseState.X >= 0) && (mouseState.X < Renderer.Instance.DeviceWidth) &&
                (mouseState.Y >= 0) && (mouseState.Y < Renderer.Instance.DeviceHeight))
            {
                if (mouseState.LeftButton == ButtonState.Pressed)
                {
                    // On the press edge, picks the slider under the pointer, or none when the
                    // press misses both.
                    if (oldMouseState.LeftButton == ButtonState.Released)
                    {
                        // Select bar
                        this.selection = null;
                        if (this.sfxVolume.Contains(currentPosition))
                        {
                            this.selection = sfxVolume;
                        }
                        else if (this.musicVolume.Contains(currentPosition))
                        {
                            this.selection = musicVolume;
                        }
                    }

                    // While the button is held, only a moved pointer re-applies the volume; a
                    // release after a press then triggers DragComplete.
                    if (currentPosition != oldMousePosition)
                    {
                        // Move selection
                        FreeDrag(currentPosition);
                    }
                }
                else if (oldMouseState.LeftButton == ButtonState.Pressed)
                {
                    // Drag completed
                    DragComplete();
                }
            }

            // Stored after handling so the next frame can detect press and release edges.
            oldMouseState = mouseState;
            oldMousePosition = currentPosition;

            // Thumb stick volume control
            bool stickYChanged = (padState.ThumbSticks.Right.Y > 0.5f) || (padState.ThumbSticks.Right.Y < -0.5f) || 
                (padState.ThumbSticks.Left.Y > 0.5f) || (padState.ThumbSticks.Left.Y < -0.5f) || 
                (padState.DPad.Down == ButtonState.Pressed) || (padState.DPad.Up == ButtonState.Pressed);
            // Stick Y beyond ±0.5 on either stick, or D-pad up or down, counts as a switch
            // request, passed through NoRepeatToggle with stickUpDown as its state.
            if (InputHelpers.NoRepeatToggle(stickYChanged, ref this.stickUpDown, ref avoidCrossWriting))
            {
                // XOR flips between row 0 (effects) and row 1 (music).
                this.currentSetting ^= 1;
                // Same formula as in Select, moving the indicator to the new row.
                this.stickRect.Y = (int) (Renderer.Instance.DeviceHeight * (0.4f + 0.2f * this.currentSetting) - Renderer.Instance.DeviceWidth * 0.02f);
                this.selection =  (this.currentSetting == 0) ? sfxVolume : musicVolume;
            }

            bool changedValue = false;
            // Only the right stick's X beyond ±0.5 changes a value; the left stick only switches
            // rows.
            if (padState.ThumbSticks.Right.X < -0.5f)
            {
                if (selection != null)
                {
                    // Moves the handle by half the device width per second from its current screen
                    // position: at 800 pixels and a 1/60 s frame, that is about 6.7 pixels per
                    // frame.
                    FreeDrag(selection.ScreenPosition() - Vector2.UnitX * deltaTime * Renderer.Instance.DeviceWidth * 0.5f);
                    changedValue = true;
                }
            }
            else if (padState.ThumbSticks.Right.X > 0.5f)
            {
                if (selection != null)
                {
                    FreeDrag(selection.ScreenPosition() + Vector2.UnitX * deltaTime * Renderer.Instance.DeviceWidth * 0.5f);
                    changedValue = true;
                }
            }
            // Fires DragComplete once on the first frame after stick movement stops, like a mouse
            // release.
            if (this.padValueChangedLastFrame && (! changedValue))
            {
                DragComplete();
            }
            this.padValueChangedLastFrame = changedValue;

            // Update the menu
            base.Update(deltaTime, kbState, padState, touchState);
        }

        private void FreeDrag(Vector2 position)
        {
            if (selection != null)
            {
                // Move returns the slider's new value, which is written straight into SoundPlayer
                // so the change is heard at once.
                float volume = selection.Move(position);
                // Reference comparisons decide which SoundPlayer volume the value goes to.
                if (selection == musicVolume)
                {
                    // Adjust background music volume as it's dragged
                    SoundPlayer.Instance.MusicVolume = volume;
                }
                else if (selection == sfxVolume)
                {
                    // Adjust sound effects volume as it's dragged
                    SoundPlayer.Instance.SfxVolume = volume;
                }
            }
        }

        private void DragComplete()
        {
            // Only the effects slider plays the test tap, at the volume just set; music changes
            // are already audible.
            if (selection == sfxVolume)
            {
                testSound.Play();
            }
        }

        public override void Draw()
        {
            // The base menu draws first, then this screen's text, sliders and indicator go on top
            // in a separate batch.
            base.Draw();

            // NonPremultiplied blending treats textures as having straight, not premultiplied,
            // alpha.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);

            DrawMenuName();

            this.sfxVolume.Draw(this.spriteBatch, this.smallFont, this.textColor, this.deviceScale);
            this.musicVolume.Draw(this.spriteBatch, this.smallFont, this.textColor, this.deviceScale);

            // Draw stick indicator
            this.spriteBatch.Draw(rightStick, stickRect, Microsoft.Xna.Framework.Color.White);

            DrawInstructions();

            spriteBatch.End();
        }
        private void DrawMenuName()
        {
            string menuName = "Settings";

            // The title is drawn at 1.5 times the device scale, at 10% of the height.
            float scale = this.deviceScale * 1.5f;
            Vector2 stringSize = this.bigFont.MeasureString(menuName) * scale;
            Vector2 position = Vector2.Zero;
            // Centres by subtracting half the scaled width; DeviceWidth / 2 is integer division,
            // so an odd width rounds down, e.g. 801 gives 400.
            position.X = Renderer.Instance.DeviceWidth / 2 - stringSize.X * 0.5f;
            position.Y = Renderer.Instance.DeviceHeight * 0.1f;
            this.spriteBatch.DrawString(this.bigFont, menuName, position, this.textColor, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Draws the thumbstick instructions.
        /// </summary>
        private void DrawInstructions()
        {
            // First line
            string text = "Use the right thumbstick";
            Vector2 stringSize = this.smallFont.MeasureString(text) * this.deviceScale;
            Vector2 position = Vector2.Zero;
            position.X = Renderer.Instance.DeviceWidth / 2 - stringSize.X * 0.5f;
            // Two lines at 75% and 80% of the height, each centred the same way as the title.
            position.Y = Renderer.Instance.DeviceHeight * 0.75f;
            this.spriteBatch.DrawString(this.smallFont, text, position, this.textColor, 0.0f, Vector2.Zero, deviceScale, SpriteEffects.None, 0.0f);

            // Second line
            text = "to change the current value";
            stringSize = this.smallFont.MeasureString(text) * this.deviceScale;
            position.X = Renderer.Instance.DeviceWidth / 2 - stringSize.X * 0.5f;
            position.Y = Renderer.Instance.DeviceHeight * 0.8f;
            this.spriteBatch.DrawString(this.smallFont, text, position, this.textColor, 0.0f, Vector2.Zero, deviceScale, SpriteEffects.None, 0.0f);
        }

#endregion

        /// <summary>
        /// Saves the volume settings.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                // Stores the current slider values; any exception from saving is swallowed, so the
                // ok icon still leaves the screen.
                Settings settings = new Settings()
                {
                    SfxVolume = this.sfxVolume.Value,
                    MusicVolume = this.musicVolume.Value
                };
                settings.Save();
            }
            catch
            {
            }
        }

#region Serialization

        public override void SaveState(XmlWriter writer)
        {
            // Writes one screen element with the name and two volume attributes; each volume
            // attribute is omitted while its slider is still null, as before the first Select.
            writer.WriteStartElement("screen");
            writer.WriteAttributeString("name", this.Name);

            if (this.sfxVolume != null)
                writer.WriteAttributeString("sfxvolume", sfxVolume.Value.ToXmlString());
            if (this.musicVolume != null)
                writer.WriteAttributeString("musicvolume", musicVolume.Value.ToXmlString());

            writer.WriteEndElement();
        }

        public override void LoadState(XElement xmlNode)
        {
            // Missing attributes leave that volume unchanged; present ones go straight into
            // SoundPlayer rather than into the sliders, which Select rebuilds from SoundPlayer's
            // values.
            XAttribute sfxVolumeNode = xmlNode.Attribute("sfxvolume");
            if (sfxVolumeNode != null)
                SoundPlayer.Instance.SfxVolume = SoundPlayer.Instance.SfxVolume.FromXmlString(sfxVolumeNode.Value);

            XAttribute musicVolumeNode = xmlNode.Attribute("musicvolume");
            if (musicVolumeNode != null)
                SoundPlayer.Instance.MusicVolume = SoundPlayer.Instance.MusicVolume.FromXmlString(musicVolumeNode.Value);
        }

#endregion
    }
}
