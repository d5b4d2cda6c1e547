using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;

using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using FairyEngine;

namespace JigsawGuru
{
    public abstract class FlickMenu : GameScreen
    {
        #region Fields

        // The title of the menu - displyed above the photo
        private readonly string menuName;

        // The list of background photos in this menu
        List<Photo> photos;

        // Amount the menu has moved (-1, +1) after a flick
        float moveAmount;

        // Direction of the move (-1 , 0, +1)
        int moveDirection;
        
        // Index of the current photo within the list above
        int currentPhoto;

        // The sprite batch
        SpriteBatch spriteBatch;

        // Rectangle used to draw a sprite
        Rectangle spriteRect;

        // Rectangles used to detect clicks on the photos
        Rectangle leftPhotoRect;
        Rectangle rightPhotoRect;

        // Font to display the title
        SpriteFont bigFont;

        // Font to display the caption
        SpriteFont smallFont;

        // Position of the menu title
        Vector2 textPosition;

        // Constant to scale things from the base resolution to the current one
        float deviceScale;

        // Color of the title and caption
        Color textColor;

        // Texture to display for the buttons that are locked
        Texture2D lockedHorizontal;
        Texture2D lockedVertical;

        // Solid white texture, if none provided by the user
        Texture2D white;

        // Buy texture
        Texture2D buy;

        // Disable texture
        Texture2D disable;

        // The icons on the right of the screen
        List<Photo> icons;

        // The selected icon
        int currentIcon;

        // Each of these flags indicates if the key is pressed or not (need to to detect        
        // the new key press and impemente debouncing)
        bool leftKeyPressed;
        bool rightKeyPressed;
        bool spaceKeyPressed;
        bool backspaceKeyPressed;

        // Previous mouse state - to detect new mouse press
        MouseState oldMouseState;

        // Each of these flags indicates if the key is pressed or not (need to to detect        
        // the new key press and impemente debouncing)
        bool leftStickLeft;
        bool leftStickRight;

        // Projection matrix - for dual-texturing effect
        Matrix projection;

        // Effect and vertix buffer - for dual-texturing effect
        DualTextureEffect dualFx;
        VertexPositionDualTexture[] dualVtx;

        // Sounds to play while in this screen
        SoundEffect tapSound;
        SoundEffect errorSound;
        SoundEffect flickSound;
        SoundEffect selectSound;

        // Background for the screen, left and right triggers and title border 
        Texture2D background;
        Texture2D border;
        Texture2D leftTrigger;
        Texture2D rightTrigger;
        #endregion

        #region Properties
        /// <summary>
        /// Name of the menu, used in the save file and to resolve the conflicts
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Abstract method to initialize icons, one per menu.
        /// </summary>
        protected abstract List<Photo> InitializeIcons();

        /// <summary>
        /// Abstract method to implement the action of each icon
        /// </summary>
        protected abstract void ClickIcon(int icon);

        /// <summary>
        /// Abstract method to mark an icon invisible
        /// </summary>
        protected abstract bool IsIconVisible(int icon);

        /// <summary>
        /// Abstract method to disable an icon
        /// </summary>
        protected abstract bool IsIconEnabled(int icon);

        /// <summary>
        /// Abstract method to initialize the background photo list
        /// </summary>
        protected abstract List<Photo> InitializePhotos();
        
        /// <summary>
        /// Abstract method to provide the texture mask
        /// </summary>
        protected abstract Texture2D TextureMask { get;}

        /// <summary>
        /// Abstract method to verify if the photo is locked, used to draw 
        /// the locked background
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        protected abstract bool IsLocked(int index);

        protected int CurrentPhoto { get { return currentPhoto; } set { currentPhoto = value; } }
        protected Color TextColor { get { return textColor; } }
        protected Texture2D IconDisable { get { return disable; } }
        protected int CurrentIcon { get { return currentIcon; } set { currentIcon = value; } }

        #endregion

        /// <summary>
        /// Ctor accepts the name of the screen.
        /// Icons are provided by the derived classes.
        /// </summary>
        public FlickMenu(string name)
        {
            this.menuName = name;
         }

        protected virtual Texture2D Icon(int icon)
        {
            if (icons[icon] == null)
                return null;
            return icons[icon].Thumbnail;
        }

        /// <summary>
        /// When the screen is selected, start listening to the tap gestures.
        /// Also reset the debouncing flags. Start with the icon that is not hidden or disabled,
        /// first one in the direction of -1
        /// </summary>
        /// <param name="args"></param>
        public virtual void Select(object[] args)
        {
            MultitouchHelpers.Instance.EnabledGestures =
                GestureType.Tap | GestureType.Flick;

            // Flags start as if the keys are already held. A key or button still down when the
            // screen opens must be released before it counts as a new press.
            leftKeyPressed = rightKeyPressed = true;
            spaceKeyPressed = backspaceKeyPressed = true;
            leftStickLeft = leftStickRight = true;

            // The base class is abstract and doesn't load content. Force content loading.
            // Is required after level complete screen is shown
            LoadExtraContent();

            currentIcon = 0;
            // Starting at 0 and stepping -1 lands on the last icon first, then walks backwards.
            // The first selectable icon from the end becomes current.
            MoveCurrentIcon(-1, false);
       }

        private void LoadExtraContent()
        {
            // tell each background photo in the list to load
            foreach (Photo photo in photos)
                photo.Load(contentMgr);

            // Load sounds
            tapSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/short_tap");
            selectSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/select");
            errorSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/error");
            flickSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/flick");

            // Load background
            background = Renderer.Instance.LoadTexture(contentMgr, "textures/menubackground", ".jpg");
            border = Renderer.Instance.LoadTexture(contentMgr, "textures/menuborder", ".png");
        }

        public void Unselect()
        {
            // nothing to do
        }
        
        public override void Initialize()
        {
            base.Initialize();

            // Retrieve the list of photos
            if (photos == null)
                photos = InitializePhotos();            
            if (photos != null)
            {
                // Every photo starts at the rest phase, so none is mid-rock when first shown.
                foreach (var item in photos) item.ScalePhase = -MathHelper.PiOver2;
            }
            // Retreive the list of icons
            icons = InitializeIcons();
            
            // Everything scales against an 800 px base width. For example, a 1280 px wide device
            // gives 1.6.
            deviceScale =  Renderer.Instance.DeviceWidth / 800f;   // base width is 800
            
            // Maps pixel coordinates straight to the screen, with y growing downwards, for the
            // dual-texture quads.
            projection = Matrix.CreateOrthographicOffCenter(0,  
                Renderer.Instance.DeviceWidth,  Renderer.Instance.FullHeight, 0, 0, 1);
        }
        
        /// <summary>
        /// Load all the background photos and all the icon photos
        /// </summary>
        public override void LoadContent(ContentManager contentMgr)
        {
            base.LoadContent(contentMgr);

            // Each icon photo should know how to load itself
            foreach (Photo photo in icons)
                if (photo != null)  photo.Load(contentMgr);
            
            // create the sprite batch
            spriteBatch = Renderer.Instance.CreateSpriteBatch();

            // Create empty sprite and photo rectangles, to use when the actual rect is needed
            spriteRect = new Rectangle();
            leftPhotoRect = new Rectangle();
            rightPhotoRect = new Rectangle();
                        
            // Load fonts
            bigFont = Renderer.Instance.LoadFont(contentMgr, "fonts/wascoSansBold20");
            smallFont = Renderer.Instance.LoadFont(contentMgr, "fonts/wascoSansBold14");

            // Define colors
            textColor = new Microsoft.Xna.Framework.Color(66, 30, 0);
                        
            // Load white texture - just in case the icon or photo is using transparency
            white = Renderer.Instance.LoadTexture(contentMgr, "textures/white");
            buy = Renderer.Instance.LoadTexture(contentMgr, "textures/buy", ".png");
            lockedHorizontal = Renderer.Instance.LoadTexture(contentMgr, "textures/lockedhorizontal", ".png");
            lockedVertical = Renderer.Instance.LoadTexture(contentMgr, "textures/lockedvertical", ".png");
            disable = Renderer.Instance.LoadTexture(contentMgr, "textures/disable", ".png");
            leftTrigger = Renderer.Instance.LoadTexture(contentMgr, "textures/xboxlefttrigger", ".png");
            rightTrigger = Renderer.Instance.LoadTexture(contentMgr,"textures/xboxrighttrigger", ".png");

            // Create the dual texturing effect
            dualFx = Renderer.Instance.CreateDualTextureEffect("flickEffect");          
            dualFx.Alpha = 1f;
            // The 50% gray diffuse colour keeps the combined output at roughly the original photo
            // brightness, since the dual-texture effect modulates by two.
            dualFx.DiffuseColor = Vector3.One * 0.5f;    // 50% gray
            dualFx.VertexColorEnabled = false;

            // Texture coordinates for the dual-texture effect.
            // Tex0 will be mapped to the world coordinates, tex1 - always use entire image (0,0)-(1,1) 
            dualVtx = new VertexPositionDualTexture[] {
                    new VertexPositionDualTexture(Vector3.Zero, Vector2.UnitY), 
                    new VertexPositionDualTexture(Vector3.Zero, Vector2.UnitX + Vector2.UnitY), 
                    new VertexPositionDualTexture(Vector3.Zero, Vector2.Zero), 
                    new VertexPositionDualTexture(Vector3.Zero, Vector2.UnitX)
            };

        }
        

        private void MoveCurrentIcon(int delta, bool playSound)
        {
            int lastIcon = currentIcon;

            // Navigate through icon list until the icon is valid and visible
            do
            {
                // Adding Count before the modulo keeps the index non-negative when delta is -1.
                // For example, with 5 icons and currentIcon 0: (0 - 1 + 5) % 5 = 4, the last icon.
                currentIcon = (currentIcon + delta + icons.Count) % icons.Count;
            }
            // Keeps stepping in the same direction past null, hidden or disabled icons. At least
            // one icon must be non-null, visible and enabled, or this loop never ends.
            while (icons[currentIcon] == null || !IsIconVisible(currentIcon) ||
                !IsIconEnabled(currentIcon));

            // If current icon changed, play the sound  (may be flipped back to the same icon)
            if (playSound && currentIcon != lastIcon)
                selectSound.Play();
        }
        
        // Update the menu logic
        public override void Update(float deltaTime, KeyboardState kbState, GamePadState padState,
            TouchCollection touchState)
        {
            // A restored "selected" value may be beyond the current list, so it falls back to the
            // first photo.
            if (currentPhoto >= photos.Count)
                currentPhoto = 0;

            base.Update(deltaTime, kbState, padState, touchState);

            bool isEdge = false;
        
            // Update the scale phase for each photo - make it rock back and forth when chosen
            UpdateScalePhases(deltaTime);
                
            // Input is read only while no flick is animating. A move in progress always runs to
            // completion.
            if (moveDirection == 0)
            {
                // Move left
                if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Left) ||
                    padState.Triggers.Left > 0.5f || padState.ThumbSticks.Right.X < -0.5f,
                    ref leftKeyPressed, ref isEdge))
                {
                    moveDirection = -1;
                }

                // Move right
                if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Right) ||
                    padState.Triggers.Right > 0.5f || padState.ThumbSticks.Right.X > 0.5f,
                    ref rightKeyPressed, ref isEdge))
                {
                    moveDirection = +1;
                }

                // Apply current selection
                if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Space) ||
                    padState.Buttons.A == ButtonState.Pressed,
                    ref spaceKeyPressed, ref isEdge)) 
                {
                    // A disabled icon does nothing, as with the mouse.
                    if (IsIconEnabled(CurrentIcon))
                    {
                        PlayIconSound(CurrentIcon);
                        ClickIcon(CurrentIcon);
                    }
                }

                // Back key or B button
                if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Back) ||
                    padState.Buttons.B == ButtonState.Pressed,
                    ref backspaceKeyPressed, ref isEdge))
                {
                    // Back key and B button always go to icon 0, whatever icon is selected and
                    // whether or not it is enabled.
                    ClickIcon(0);       // icon #0 is always a back button
                }
                
                // Detect tap - to move left/right or to select the icon
                MouseState state = Mouse.GetState();

                // A click counts on release: pressed last frame, released now.
                if (state.LeftButton == ButtonState.Released && oldMouseState.LeftButton == ButtonState.Pressed)
                {
                    Vector2 position = Vector2.Zero;
                    position.X = state.X;
                    position.Y = state.Y;

                    UseIcon(position);
                    // One release is offered both to the icons and to the side photos. Both may
                    // react if their rectangles overlap.
                    ClickPhoto(position);
                }
                oldMouseState = state;
                
                // Move left/right
                if (InputHelpers.NoRepeatToggle(padState.ThumbSticks.Left.X < -0.5f ||
                    padState.DPad.Left == ButtonState.Pressed,
                    ref leftStickLeft, ref isEdge))
                {
                    MoveCurrentIcon(-1, true);
                }

                if (InputHelpers.NoRepeatToggle(padState.ThumbSticks.Left.X > 0.5f ||
                    padState.DPad.Right == ButtonState.Pressed,
                    ref leftStickRight, ref isEdge))
                {
                    MoveCurrentIcon(+1, true);
                }
                
                // With fewer than three photos, don't wrap around. Check left-right only
                if (photos.Count < 3)
                {
                    // With one or two photos there is no wrap-around. A move past either end is
                    // cancelled. The error sound plays only when there are photos at all.
                    int newPhoto = currentPhoto + moveDirection;
                    if (newPhoto < 0 || newPhoto >= photos.Count)
                    {
                        moveDirection = 0;

                        if (photos.Count > 0)
                            errorSound.Play();  // message that we pressed the button but it's prevented.
                    }
                }

                // play the sound once after the move direction is determined in this run
                if (moveDirection != 0)
                    flickSound.Play();

            }
            else
            {
                // To crossdissolve, write the moveAmount from -1 to +1                
                moveAmount += moveDirection * deltaTime * 5;
                // moveAmount grows by 5 per second, so a flick crosses +/-1 after about 0.2 s.
                // Only then does currentPhoto change and the menu accept input again.
                if (moveAmount < -1 || moveAmount > 1)
                {
                    // Adding Count keeps the index non-negative when moving left past photo 0.
                    currentPhoto = (currentPhoto + moveDirection + photos.Count) % photos.Count;


                    moveAmount = 0;
                    moveDirection = 0;
                }
            }
        }


        /// <summary>
        /// Check if one of the icons was just tapped and if it was - apply its action
        /// </summary>
        private void UseIcon(Vector2 position)
        {
            int tapped = TappedIcon(position);

            // Hidden icons are not drawn and do nothing.
            if (tapped >= 0 && icons[tapped] != null && IsIconVisible(tapped))
            {
                if (IsIconEnabled(tapped))
                {
                    PlayIconSound(tapped);

                    currentIcon = tapped;
                    ClickIcon(currentIcon);
                }
                else
                    errorSound.Play();  // message that we pressed the button but it's disabled
            }
        }

        protected virtual void PlayIconSound(int icon)
        {
            tapSound.Play();
        }
        

        public override void Draw()
        {
            Renderer.Instance.Clear(Color.Black);
            Renderer.Instance.Wireframe = false;

            // Draw background
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);
            
            spriteRect.X = spriteRect.Y = 0;
            spriteRect.Width = Renderer.Instance.DeviceWidth;
            spriteRect.Height = Renderer.Instance.DeviceHeight;
            spriteBatch.Draw(background, spriteRect, Color.White);
            spriteBatch.End();
            

            // Side rectangles are cleared each frame and set again only when a thumbnail is drawn
            // at -1 or +1. This way a photo that is not shown cannot be clicked.
            leftPhotoRect = rightPhotoRect = Rectangle.Empty;


            if (photos.Count == 0)
            {
            }
            else if (photos.Count == 1)
            {
                DrawThumbnail(0);
            }
            else if (photos.Count == 2)
            {
                // With two photos, the other one sits at +1 when the current one is index 0, and
                // at -1 otherwise. It is drawn first so the current photo overlaps it.
                DrawThumbnail(currentPhoto == 0 ? +1 : -1);
                DrawThumbnail(0);
            }
            else
            {
                // Drawn from the outside in, so the centre photo ends up on top of its neighbours.
                DrawThumbnail(-2);
                DrawThumbnail(+2);
                DrawThumbnail(-1);
                DrawThumbnail(+1);
                DrawThumbnail(0);
            }

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);

            
            DrawTriggers();
            DrawMenuName();
            DrawIcons();

            spriteRect.X = spriteRect.Y = 0;
            spriteRect.Width = Renderer.Instance.DeviceWidth;
            spriteRect.Height = Renderer.Instance.DeviceHeight;
            spriteBatch.Draw(border, spriteRect, Color.White);
          
            spriteBatch.End();
            
            
            base.Draw();
        }


        public override void SaveState(XmlWriter writer)
        {
            base.SaveState(writer);

            writer.WriteStartElement("screen");

            writer.WriteAttributeString("name", Name);
            // Only the photo index is stored. Update resets it to 0 if the list has shrunk by the
            // time it is loaded.
            writer.WriteAttributeString("selected", currentPhoto.ToString());

            writer.WriteEndElement();
        }

        public override void LoadState(XElement xmlNode)
        {
            XAttribute attribute;
            attribute = xmlNode.Attribute("selected");
            // A missing attribute selects photo 0. A value that is not an integer makes int.Parse
            // throw.
            currentPhoto = (attribute == null) ? 0 : int.Parse(attribute.Value);
        }

        /// <summary>
        /// Update the photo ScalePhase variable for each photo. Every photo will move to -PI/2 except
        /// the selected photo. Selected will move back and forth
        /// </summary>
        private void UpdateScalePhases(float deltaTime)
        {
            for (int i = 0; i < photos.Count; i++)
            {
                Photo photo = photos[i];

                // The selected photo keeps rocking while the menu is idle. Any other photo keeps
                // advancing until its phase gets back to the rest value -PI/2, so it finishes its
                // swing instead of jumping.
                if ((moveDirection == 0 && i == currentPhoto) || !(Math.Abs(photo.ScalePhase + MathHelper.PiOver2) < 0.01f))
                {
                    float oldValue = photo.ScalePhase;

                    // Advances 6 radians per second, so one full rock takes about 2*PI/6, roughly
                    // 1.05 s. WrapAngle keeps the phase in [-PI, PI].
                    photo.ScalePhase += 6 * deltaTime;
                    photo.ScalePhase = MathHelper.WrapAngle(photo.ScalePhase);

                    // If crossed the -PI/2 from below - reset to -PI/2
                    if (oldValue < -MathHelper.PiOver2 && photo.ScalePhase > -MathHelper.PiOver2)
                        photo.ScalePhase = -MathHelper.PiOver2;
                }
            }
        }
        /// <summary>
        /// Draw the user-specified title at the top center
        /// </summary>
        private void DrawMenuName()
        {
            float textScale = deviceScale*1.5f;
            Vector2 size = bigFont.MeasureString(menuName) * textScale;

            textPosition.X = Renderer.Instance.DeviceWidth/2 - size.X * 0.5f;
            textPosition.Y = Renderer.Instance.DeviceHeight * 0.1f;
            
            spriteBatch.DrawString(bigFont, menuName, textPosition, textColor, 0,
                Vector2.Zero, textScale, SpriteEffects.None, 0);
        }
        
        protected virtual float ThumbnailPosY { get { return 0.46f; } }
        protected virtual float ThumbnailZoom { get { return 0.34f; } }

        /// <summary>
        /// Calculate the position and size of the thumbnail. indexOffset is -2/-1/0/+1/+2 representing 
        /// items around the currentPhoto
        /// </summary>
        private Rectangle ThumbnailRect(int indexOffset, float scale, bool horizontal)
        {
            float textureScale = ThumbnailZoom;
            Rectangle rect = Rectangle.Empty;
            float distance = 0.32f;

            if (horizontal)
            {
                rect.Height = (int)(Renderer.Instance.DeviceHeight * textureScale * scale);
                // Landscape thumbnails are 4:3. For example, at 480 px high with zoom 0.34 and
                // scale 1, the height is 163 and the width is 217.
                rect.Width = rect.Height * 4 / 3;
                // Each slot is 0.32 of the screen width from the centre. At 800 px wide, offset +1
                // is 256 px right. Subtracting moveAmount slides all thumbnails as the flick
                // progresses.
                rect.X = Renderer.Instance.DeviceWidth / 2 - rect.Width / 2 + (int)(Renderer.Instance.DeviceWidth * distance * (-moveAmount + indexOffset));
                rect.Y = (int)(Renderer.Instance.DeviceHeight * ThumbnailPosY - rect.Height / 2);
            }
            else
            {
                // Portrait thumbnails use the same base length for the width and are 3:4, so both
                // orientations have equal short sides.
                rect.Width = (int)(Renderer.Instance.DeviceHeight * textureScale * scale);
                rect.Height = rect.Width * 4 / 3;
                rect.X = Renderer.Instance.DeviceWidth/2 - rect.Width/2 + (int)(Renderer.Instance.DeviceWidth * distance * (-moveAmount + indexOffset));
                rect.Y = (int)(Renderer.Instance.DeviceHeight * ThumbnailPosY - rect.Height / 2);
            }
            return rect;
        }

        /// <summary>
        /// Draw one photo from the list. item can be -2,-1,0,+1,+2 - to identify the photos to
        /// the left and to the right of the cuurent photo.
        /// </summary>
        private void DrawThumbnail(int indexOffset)
        {
            bool horizontal = true;
            int index = ((currentPhoto + indexOffset + photos.Count) % photos.Count);
            
            Texture2D texture = photos[index].Thumbnail;
            if (texture != null)
            {
                // A square texture counts as horizontal.
                horizontal = texture.Width >= texture.Height;

                // Scale is 1 + 0.1*sin(phase). At the rest phase -PI/2 this gives 0.9, and it
                // peaks at 1.1 when the phase is +PI/2.
                float thumbnailScale = 1.0f + 0.1f * (float)Math.Sin(photos[index].ScalePhase);
                spriteRect = ThumbnailRect(indexOffset, thumbnailScale, horizontal);

                // Save the current position to be used to detect the screen touch
                if (indexOffset == -1) leftPhotoRect = spriteRect;
                if (indexOffset == +1) rightPhotoRect = spriteRect;

                // Prepare the coordinates for the dual-texture - mask the texture with the photo
                dualVtx[0].Position = spriteRect.X * Vector3.UnitX +
                        (spriteRect.Y + spriteRect.Height) * Vector3.UnitY;

                dualVtx[2].Position = spriteRect.X * Vector3.UnitX +
                        spriteRect.Y * Vector3.UnitY;

                dualVtx[3].Position = (spriteRect.X + spriteRect.Width) * Vector3.UnitX +
                        spriteRect.Y * Vector3.UnitY;

                dualVtx[1].Position = (spriteRect.X + spriteRect.Width) * Vector3.UnitX +
                        (spriteRect.Y + spriteRect.Height) * Vector3.UnitY;

                // Draw the photo using the dual-texture effect and the TextureMask provided be the client
                dualFx.Parameters["WorldViewProj"].SetValue(projection);
                dualFx.Texture = texture;
                Texture2D mask = TextureMask;
                // With no mask given, the solid white texture stands in as the second texture.
                dualFx.Texture2 = (mask != null) ? mask : white;
                Renderer.Instance.DrawUserPrimitives<VertexPositionDualTexture>(
                    PrimitiveType.TriangleStrip, dualVtx, 2, dualFx);


                // should show icon
                if (IsLocked(index))
                {
                    // The lock overlay uses scale 1, so it does not rock along with the photo
                    // beneath it.
                    spriteRect = ThumbnailRect(indexOffset, 1, horizontal);

                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
                        SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);

                    spriteBatch.Draw(horizontal ? lockedHorizontal : lockedVertical, spriteRect, Color.White);

                    spriteBatch.End();
                }
            }

            // Draw the caption - only for the center item 
            if (indexOffset == 0 && moveDirection == 0)
                DrawText(photos[index], spriteBatch, bigFont, smallFont, deviceScale);
            
        }

        protected virtual void DrawText(Photo photo, SpriteBatch sprite, 
            SpriteFont titleFont, SpriteFont descFont, float textScale)
        {
            string title = photo.Title;
            string[] lines = photo.Description;

            float textSpacing = descFont.MeasureString("A").Y * textScale;
            
            Vector2 textPosition = Vector2.Zero;
            // Description lines start two line spacings above 90% of the screen height. The title
            // is placed just above the first line.
            textPosition.Y = Renderer.Instance.DeviceHeight * 0.9f - 2 * textSpacing;
            
            // Need to measure each string, center it and print at the right position
            sprite.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);

            if (lines != null)
            {
                foreach (string line in lines)
                {
                    Vector2 caption_size = descFont.MeasureString(line) * textScale;
                    textPosition.X = Renderer.Instance.DeviceWidth / 2 - caption_size.X * 0.5f;

                    sprite.DrawString(descFont, line, textPosition, textColor, 0, Vector2.Zero,
                        textScale, SpriteEffects.None, 0);

                    textPosition.Y += textSpacing;
                }
            }
            if (title != null)
            {
                Vector2 title_size = titleFont.MeasureString(title) * textScale;
                // The title is positioned independently of how many description lines were drawn.
                textPosition.Y = Renderer.Instance.DeviceHeight * 0.9f - 2 * textSpacing - title_size.Y;
                textPosition.X = Renderer.Instance.DeviceWidth / 2 - title_size.X * 0.5f;

                sprite.DrawString(titleFont, title, textPosition, textColor, 0, Vector2.Zero,
                    textScale, SpriteEffects.None, 0);
            }
            sprite.End();
        }
        


        private void DrawTriggers()
        {
            Rectangle rect = Rectangle.Empty;

            // Display at 35% of the original image
            const float TriggerScale = 0.35f;
            rect.X = (int)(Renderer.Instance.DeviceWidth*0.1f);
            rect.Y = (int)(Renderer.Instance.DeviceHeight * 0.1f);
            // Trigger images are drawn at 35% of their pixel size times deviceScale, so they grow
            // with screen width.
            rect.Width = (int)(leftTrigger.Width * TriggerScale * deviceScale);
            rect.Height = (int)(leftTrigger.Height * TriggerScale * deviceScale);

            spriteBatch.Draw(leftTrigger, rect, Color.White);

            // Mirrors the left trigger rectangle about the vertical centre line for the right
            // trigger.
            rect.X = Renderer.Instance.DeviceWidth - rect.X - rect.Width;

            spriteBatch.Draw(rightTrigger, rect, Color.White);
        }

        private void DrawIcons()
        {
            for (int i = 0; i < icons.Count; i++)
            {
                if (!IsIconVisible(i)) continue;

                Texture2D image = Icon(i);
                if (image != null)
                {
                    Rectangle rect = IconRect(i);
                    // Shrinks the drawn icon by 1 px on every side of its hit rectangle.
                    rect.Inflate(-1, -1);
                    // Icon 7 shows the buy texture instead of its own image when the current photo
                    // is locked.
                    if (i == 7 && IsLocked(currentPhoto))
                    {
                        image = buy;
                    }
                    // The selected icon gets the active colour even if disabled. Other icons are
                    // white when enabled and gray when not.
                    spriteBatch.Draw(image, rect, 
                        currentIcon == i ? ButtonHelper.ActiveButtonColor : ((IsIconEnabled(i)) ? Color.White : Color.Gray));
                }
            }
        }

        private Rectangle IconRect(int index)
        {
            return ButtonHelper.IconRect(index);
        }

        /// <summary>
        /// Simulates a click to one of the photos, to browse through 
        /// </summary>
        void ClickPhoto(Vector2 position)
        {
            // Clicks are ignored while a flick is animating, so a move cannot be restarted
            // mid-way.
            if (moveDirection != 0) return;

            int x = (int)position.X;
            int y = (int)position.Y;
            if (leftPhotoRect.Contains(x, y))
                moveDirection = -1;
            // If both rectangles contain the point, the right move wins because it is checked
            // last.
            if (rightPhotoRect.Contains(x, y))
                moveDirection = +1;
        }
        /// <summary>
        /// Check if one of the icons was just tapped.
        /// </summary>
        private int TappedIcon(Vector2 position)
        {
            int x = (int)position.X;
            int y = (int)position.Y;
            // Returns the first icon whose rectangle holds the point, including null, hidden or
            // disabled icons. The callers filter those out.
            for (int i = 0; i < icons.Count; i++)
            {
                if (IconRect(i).Contains(x, y))
                    return i;
            }

            // Tap in the empty space => return -1
            return -1;
        }

    }
}
