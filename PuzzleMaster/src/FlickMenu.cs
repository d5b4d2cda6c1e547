/*
 * Runs a carousel menu screen: photo thumbnails slide left or right under a row of tappable icons,
 * and SavedGameInfo turns the attributes of a saved-game XML element into a Photo to show in it.
 * Initialize builds the photo and icon lists from the subclass, LoadContent loads icon textures,
 * fonts and the dual-texture effect, and Select loads photo content and sounds and picks a
 * starting icon. Each Update either reads keyboard, pad and mouse input to start a move or
 * advances the running slide. When the slide passes a full step, currentPhoto moves by one. Draw
 * lays the thumbnails out from currentPhoto and moveAmount, and records the neighbour rectangles
 * that later clicks are tested against. Subclasses decide what the photos and icons are and what
 * clicking an icon does.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using FairyEngine;

namespace PuzzleMaster
{
	/// <summary>
	/// Holds one saved game's attributes as strings; CreatePhoto builds a Photo only when photo,
	/// rows and columns were all present, and returns null otherwise.
	/// </summary>
	public class SavedGameInfo
	{
		private string photoName;
		private string rows;
		private string cols;
		private string time;
		private string date;
		
		public string PhotoName { get { return photoName; } }
		
		/// <summary>
		/// A missing attribute leaves its field null, except date, which becomes an empty string.
		/// TimeSpan.Parse throws on a malformed time. Days are dropped from the time, so
		/// "1.02:03:04" shows as "02:03:04".
		/// </summary>
		public void LoadInfo(XElement element)
		{
			XAttribute photo = element.Attribute("photo");
			photoName = photo != null ? photo.Value : null;
			
			XAttribute r = element.Attribute("rows");
			rows = r != null ? r.Value : null;
			
			XAttribute c = element.Attribute("columns");
			cols = c != null ? c.Value : null;
			
			XAttribute t = element.Attribute("time");
			time = null;
			if (t != null) {
				TimeSpan span = TimeSpan.Parse(t.Value);
				time = string.Format("{0:00}:{1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds);
			}
			
			XAttribute d = element.Attribute("date");
			date = d != null ? d.Value : "";
		}
		
		public Photo CreatePhoto()
		{
			Photo photo = null;
			
			if (photoName != null && rows != null && cols != null) {
				// Every "photos/" in the name becomes "photos/thumbnails/". Columns "4" and rows
				// "3" give "4x3". The description lines are the formatted time, which may be null,
				// and the date.
				string thumbName = photoName.Replace("photos/", "photos/thumbnails/");
				string dimensions = string.Format("{0}x{1}", cols, rows);
				photo = new Photo(thumbName, dimensions, new string[] { time, date }, Photo.Format.Image);
			}
			return photo;
		}
	}
	
	public abstract class FlickMenu : GameScreen
	{
		private readonly string menuName;
		private List<Photo> photos = null;
		
		#region Selection Data

		/// <summary>
		/// moveAmount is the slide progress in thumbnail steps and runs toward ±1 while
		/// moveDirection is -1 or 1; 0 means idle.
		/// </summary>
		float moveAmount = 0;
		int moveDirection = 0;
		int currentPhoto = 0;
		
		protected int CurrentPhoto
		{
			get { return currentPhoto; }
			set { currentPhoto = value; }
		}
				
		SpriteBatch spriteBatch;
		
		/// <summary>
		/// leftPhotoRect and rightPhotoRect hold where the neighbour thumbnails were last drawn.
		/// Draw resets them to Empty, so only a neighbour actually on screen can be clicked.
		/// </summary>
		Rectangle spriteRect = new Rectangle();
		Rectangle leftPhotoRect = new Rectangle();
		Rectangle rightPhotoRect = new Rectangle();
		
		SpriteFont bigFont;
		SpriteFont smallFont;
		Vector2 textPosition = new Vector2();
		
		/// <summary>
		/// deviceScale is the device width divided by 800.
		/// </summary>
		float deviceScale;
		Color textColor;
		
		Texture2D lockedHorizontal;
		Texture2D lockedVertical;
		Texture2D white;
		
		Texture2D buy;
		Texture2D disable;
		
		protected Color TextColor { get { return textColor; } }
		protected Texture2D IconDisable { get { return disable; } }
		
		List<Photo> icons;
		int currentIcon = 0;
				
		protected int CurrentIcon { get { return currentIcon; } set { currentIcon = value; } }
		
		bool leftKeyPressed = false, rightKeyPressed = false;
		bool spaceKeyPressed = false, backspaceKeyPressed = false;

		MouseState oldMouseState;
		
		Matrix projection;
				
		DualTextureEffect dualFx;
		VertexPositionDualTexture[] dualVtx;
		
		/// <summary>
		/// Corners are bottom-left, bottom-right, top-left, top-right, the order a two-triangle
		/// strip needs. Only the texture coordinates are fixed here; DrawThumbnail sets the
		/// positions for each thumbnail.
		/// </summary>
		private void InitializeVertexBuffer()
		{
			dualVtx = new VertexPositionDualTexture[] {
				new VertexPositionDualTexture(Vector3.Zero,  Vector2.UnitY),
				new VertexPositionDualTexture(Vector3.Zero,  Vector2.UnitX + Vector2.UnitY),
				new VertexPositionDualTexture(Vector3.Zero,  Vector2.Zero),
				new VertexPositionDualTexture(Vector3.Zero,  Vector2.UnitX),
			};
		}

		SoundEffect tapSound;
		SoundEffect errorSound;
		SoundEffect flickSound;
		
		Texture2D background, border;

		#endregion

		public abstract string Name { get; }
		
		public FlickMenu(string name)
		{
			menuName = name;
		}
		
		protected abstract List<Photo> InitializeIcons();
		
		protected abstract void ClickIcon(int icon);
		protected abstract bool IsIconVisible(int icon);
		protected abstract bool IsIconEnabled(int icon);
		
		protected virtual Texture2D Icon(int icon)
		{
			return icons[icon] != null ? icons[icon].Thumbnail : null;
		}
		
		protected abstract List<Photo> InitializePhotos();
		
		protected abstract Texture2D TextureMask { get; }
		protected abstract bool IsLocked(int index);

		/// <summary>
		/// Needs Initialize first, because photos and icons are built there. Stepping -1 from icon
		/// 0 wraps to the last usable icon; with eight usable icons, currentIcon ends as 7.
		/// </summary>
		public virtual void Select(object[] args)
		{
			MultitouchHelpers.Instance.EnabledGestures = GestureType.Tap | GestureType.Flick;

			leftKeyPressed = rightKeyPressed = true;
			spaceKeyPressed = backspaceKeyPressed = true;
			
			LoadExtraContent();
			currentIcon = 0;
			MoveCurrentIcon(-1);
		}
		
		private void LoadExtraContent()
		{
			foreach (Photo photo in photos) {
				photo.Load(contentMgr);
			}
			
			tapSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/short_tap");
			errorSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/error");
			flickSound = SoundPlayer.Instance.LoadSound(contentMgr, "sounds/flick");
			background = Renderer.Instance.LoadTexture(contentMgr, "textures/menubackground", ".jpg");
			border = Renderer.Instance.LoadTexture(contentMgr, "textures/menuborder", ".png");
		}
	
		public void Unselect()
		{
		}
		
		#region Initialization, Loading and Drawing
		public override void Initialize()
		{
			base.Initialize();

			// The photo list is built only once. Each photo's phase is reset to -π/2, where sin is
			// -1, so a resting thumbnail draws at scale 0.9.
			if (photos == null) {
				photos = InitializePhotos();
			}
			if (photos != null) {
				foreach (Photo photo in photos) {
					photo.ScalePhase = -(float)(Math.PI / 2);
				}
			}
			icons = InitializeIcons();

			// A 480-pixel-wide device gives 0.6.
			deviceScale = Renderer.Instance.DeviceWidth / 800.0f;

			// The projection has y pointing up from the bottom edge, so DrawThumbnail flips screen
			// y when it places vertices.
			projection = Matrix.CreateOrthographicOffCenter(0, Renderer.Instance.DeviceWidth,
				0f, Renderer.Instance.DeviceHeight, 0f, 1f);

		}

		public override void LoadContent(ContentManager contentMgr)
		{
			base.LoadContent(contentMgr);

			foreach (Photo icon in icons) {
				if (icon != null) {
					icon.Load(contentMgr);
				}
			}

			spriteBatch = Renderer.Instance.CreateSpriteBatch();

			spriteRect = new Rectangle();
			leftPhotoRect = new Rectangle();
			rightPhotoRect = new Rectangle();

			bigFont = Renderer.Instance.LoadFont(contentMgr, "fonts/wascoSansBold20");
			smallFont = Renderer.Instance.LoadFont(contentMgr, "fonts/wascoSansBold14");
			textColor = new Color(66, 30, 0);

			white = Renderer.Instance.LoadTexture(contentMgr, "textures/white");
			buy = Renderer.Instance.LoadTexture(contentMgr, "textures/buy");
			lockedHorizontal = Renderer.Instance.LoadTexture(contentMgr, "textures/lockedhorizontal");
			lockedVertical = Renderer.Instance.LoadTexture(contentMgr, "textures/lockedvertical");
			disable = Renderer.Instance.LoadTexture(contentMgr, "textures/disable");

			dualFx = Renderer.Instance.CreateDualTextureEffect("flickEffect");
			dualFx.Alpha = 1.0f;
			dualFx.DiffuseColor = Vector3.One * 0.50f;
			dualFx.VertexColorEnabled = false;

			InitializeVertexBuffer();
		}
				
		#region Input Properties
		
		/// <summary>
		/// Steps by delta, wrapping, until it reaches a non-null, visible and enabled icon. Adding
		/// icons.Count keeps the modulo non-negative for delta -1. Needs a non-empty list with at
		/// least one usable icon.
		/// </summary>
		private void MoveCurrentIcon(int delta)
		{
			do {
				currentIcon = (currentIcon + delta + icons.Count) % icons.Count;
			} while (icons[currentIcon] == null || !IsIconVisible(currentIcon) || !IsIconEnabled(currentIcon));
		}
				
		public override void Update(float deltaTime, KeyboardState kbState, GamePadState padState, TouchCollection touchState)
		{
			// LoadState may restore an index beyond the current list, so it falls back to the
			// first photo.
			if (currentPhoto >= photos.Count) {
				currentPhoto = 0;
			}

			base.Update(deltaTime, kbState, padState, touchState);
			
			bool dummy = false;
			UpdateScalePhases(deltaTime);
			
			if (moveDirection == 0) {
				if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Left), ref leftKeyPressed, ref dummy)) {
					moveDirection = -1;
				}
				if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Right), ref rightKeyPressed, ref dummy)) {
					moveDirection = 1;
				}
	
				if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Space) || padState.Buttons.A == ButtonState.Pressed, ref spaceKeyPressed, ref dummy)) {
					// Space or pad A triggers icon 7 and Back or pad B icon 0 directly; a hidden or
					// disabled icon 7 gives the error sound instead, as a tap on it does.
					if (IsIconVisible(7) && IsIconEnabled(7))
						ClickIcon(7);
					else
						errorSound.Play();
				}
				if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Back) || padState.Buttons.B == ButtonState.Pressed, ref backspaceKeyPressed, ref dummy)) {
					ClickIcon(0);
				}
				
				MouseState newMouseState = Mouse.GetState();
				
				// A click acts on release: the button was pressed in the last frame and is
				// released now. The icon test and the photo test both run on the same point.
				if (newMouseState.LeftButton == ButtonState.Released && oldMouseState.LeftButton == ButtonState.Pressed) {
					Vector2 position = Vector2.Zero;
					position.X = newMouseState.X;
					position.Y = newMouseState.Y;
					UseIcon(position);
					ClickPhoto(position);
				}
				oldMouseState = newMouseState;

				// With fewer than three photos the carousel does not wrap. A move off either end
				// is cancelled; for example, with two photos, currentPhoto 1 and direction 1, the
				// target 2 is out of range. The error sound plays unless the list is empty.
				if (photos.Count < 3) {
					int photo = currentPhoto + moveDirection;
					if (photo < 0 || photo >= photos.Count) {
						moveDirection = 0;
						if (photos.Count > 0) {
							errorSound.Play();
						}
					}
				}

				// The sound plays once, as a move starts, because this branch runs only while
				// idle.
				if (moveDirection != 0) {
					flickSound.Play();
				}
			}
			else {
				// At 5 units per second a step takes about 0.2 s. Then the index moves with
				// wraparound: with five photos, 0 moving -1 becomes (0-1+5)%5 = 4.
				moveAmount += moveDirection * deltaTime * 5;
				if (moveAmount < -1.0f || moveAmount > 1.0f) {
					currentPhoto = (currentPhoto + moveDirection + photos.Count) % photos.Count;
					moveAmount = 0;
					moveDirection = 0;
				}
			}
		}

		private void UseIcon(Vector2 position)
		{
			int icon = TappedIcon(position);
			// Indices without an icon entry and hidden icons are ignored; disabled icons give the
			// error sound instead of acting.
			if (icon >= 0 && icons[icon] != null && IsIconVisible(icon)) {
				if (IsIconEnabled(icon)) {
					PlayIconSound(icon);
					currentIcon = icon;
					ClickIcon(currentIcon);
				}
				else {
					errorSound.Play();
				}
			}
		}
		
		protected virtual void PlayIconSound(int icon)
		{
			tapSound.Play();
		}
		
		/// <summary>
		/// Drawing order is background, then thumbnails through the dual-texture effect outside any
		/// sprite batch, then menu name, icons and border on top.
		/// </summary>
		public override void Draw()
		{
			Renderer.Instance.Clear(Color.Black);
			Renderer.Instance.Wireframe = false;
			
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);
			
			spriteRect.X = spriteRect.Y = 0;
			spriteRect.Width = Renderer.Instance.DeviceWidth;
			spriteRect.Height = Renderer.Instance.DeviceHeight;
			
			spriteBatch.Draw(background, spriteRect, Color.White);
			
			spriteBatch.End();	
			
			leftPhotoRect = rightPhotoRect = Rectangle.Empty;
			// With two photos, the other photo sits on the side the no-wrap rule allows: right
			// when currentPhoto is 0, otherwise left. In the default case the outer thumbnails are
			// drawn first, so the centre one ends on top.
			switch(photos.Count) {
				case 1: DrawThumbnail(0); break;
				case 2:
					DrawThumbnail(currentPhoto == 0 ? 1 : -1);
					DrawThumbnail(0);
					break;
				case 0:
					break;
				default:						
					DrawThumbnail(-2);
					DrawThumbnail(2);
					DrawThumbnail(-1);
					DrawThumbnail(1);
					DrawThumbnail(0);
					break;
			}
			
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);
			
			DrawMenuName();
			DrawIcons();
			spriteRect.X = spriteRect.Y = 0;
			spriteRect.Width = Renderer.Instance.DeviceWidth;
			spriteRect.Height = Renderer.Instance.DeviceHeight;
			
			spriteBatch.Draw(border, spriteRect, Color.White);
			spriteBatch.End();	

			base.Draw();
		}
		#endregion

		#region Save / Load

		/// <summary>
		/// Only the selected photo index is saved. LoadState reads it back with int.Parse, which
		/// throws on a non-integer. A missing attribute gives 0.
		/// </summary>
		public override void SaveState(XmlWriter writer)
		{
			base.SaveState(writer);
			writer.WriteStartElement("screen");
			writer.WriteAttributeString("name", Name);
			writer.WriteAttributeString("selected", currentPhoto.ToString());
			writer.WriteEndElement();
		}

		public override void LoadState(XElement xmlNode)
		{
			XAttribute attrSelected = xmlNode.Attribute("selected");
			currentPhoto = attrSelected != null ? int.Parse(attrSelected.Value) : 0;
		}

		#endregion

		/// <summary>
		/// The centred photo pulses while idle: its phase grows at 6 rad/s and is wrapped to ±π, so
		/// the scale swings 0.9–1.1 about once a second. Any other photo off its rest phase keeps
		/// advancing until it crosses -π/2 from below, then snaps there, finishing its cycle.
		/// &amp;&amp; binds before ||.
		/// </summary>
		private void UpdateScalePhases(float deltaTime)
		{
			float restPhase = -(float)(Math.PI / 2);
			for (int i = 0; i < photos.Count; ++i) {

				Photo photo = photos[i];
				if (moveDirection == 0 && i == currentPhoto || !(Math.Abs(photo.ScalePhase - restPhase) < 0.01f)) {
					float prev = photo.ScalePhase;
					photo.ScalePhase += 6.0f * deltaTime;
					photo.ScalePhase = MathHelper.WrapAngle(photo.ScalePhase);
					if (prev < restPhase && photo.ScalePhase > restPhase) {
						photo.ScalePhase = restPhase;
					}
				}
			}
		}

		private void DrawMenuName()
		{
			float scale = deviceScale * 1.5f;			
			Vector2 dimensions = bigFont.MeasureString(menuName) * scale;
			
			// The name is centred horizontally at 7% of the height, at 1.5 times deviceScale.
			textPosition.X = Renderer.Instance.DeviceWidth / 2 - dimensions.X * 0.5f;
			textPosition.Y = Renderer.Instance.DeviceHeight * 0.07f;

			spriteBatch.DrawString(bigFont, menuName, textPosition, textColor, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
		}
		
		protected virtual float ThumbnailPosY { get { return 0.45f; } }
	
		/// <summary>
		/// Landscape rectangles are 35% of the device height tall and 4:3 wide; portrait ones swap
		/// the sides. Neighbours are 32% of the width apart, shifted by -moveAmount. On 800x480 at
		/// scale 1 with offset 0, the result is 224x168 at (288,132), and offset 1 moves it to x =
		/// 544.
		/// </summary>
		private Rectangle ThumbnailRect(int indexOffset, float scale, bool horizontal)
		{
			Rectangle rect = Rectangle.Empty;
			if (horizontal) {
				rect.Height = (int)(Renderer.Instance.DeviceHeight * 0.35f * scale);
				rect.Width = rect.Height * 4 / 3;
				rect.X = Renderer.Instance.DeviceWidth / 2 - rect.Width / 2 + (int)(Renderer.Instance.DeviceWidth * 0.32f * (-moveAmount + indexOffset));
				rect.Y = (int)(Renderer.Instance.DeviceHeight * ThumbnailPosY - rect.Height / 2);
			}
			else {
				rect.Width = (int)(Renderer.Instance.DeviceHeight * 0.35f * scale);
				rect.Height = rect.Width * 4 / 3;
				rect.X = Renderer.Instance.DeviceWidth / 2 - rect.Width / 2 + (int)(Renderer.Instance.DeviceWidth * 0.32f * (-moveAmount + indexOffset));
				rect.Y = (int)(Renderer.Instance.DeviceHeight * ThumbnailPosY - rect.Height / 2);
			}
			return rect;
		}

		private void DrawThumbnail(int indexOffset)
		{
			bool horizontal = true;
			// The offset wraps around the list; with five photos, currentPhoto 0 and offset -2
			// give index 3.
			int photoIndex = (currentPhoto + indexOffset + photos.Count) % photos.Count;
			Texture2D thumb = photos[photoIndex].Thumbnail;

			if (thumb != null) {
				horizontal = (thumb.Width >= thumb.Height);

				float thumbScale = 1.0f + 0.1f * (float)Math.Sin(photos[photoIndex].ScalePhase);
				spriteRect = ThumbnailRect(indexOffset, thumbScale, horizontal);
				if (indexOffset == -1) {
					leftPhotoRect = spriteRect;
				}
				if (indexOffset == 1) {
					rightPhotoRect = spriteRect;
				}

				// The rectangle has its origin at the top-left, while the projection's y runs up,
				// so each corner's y becomes DeviceHeight minus the screen y.
				dualVtx[0].Position = spriteRect.X * Vector3.UnitX +
					(Renderer.Instance.DeviceHeight - (spriteRect.Y + spriteRect.Height)) * Vector3.UnitY;
				dualVtx[2].Position = spriteRect.X * Vector3.UnitX +
					(Renderer.Instance.DeviceHeight - spriteRect.Y) * Vector3.UnitY;
				dualVtx[3].Position = (spriteRect.X + spriteRect.Width) * Vector3.UnitX +
					(Renderer.Instance.DeviceHeight - spriteRect.Y) * Vector3.UnitY;
				dualVtx[1].Position = (spriteRect.X + spriteRect.Width) * Vector3.UnitX +
					(Renderer.Instance.DeviceHeight - (spriteRect.Y + spriteRect.Height)) * Vector3.UnitY;

				dualFx.Parameters["WorldViewProj"].SetValue(projection);
				dualFx.Texture = thumb;
				Texture2D mask = TextureMask;
				// Without a subclass mask, the white texture fills the second texture slot.
				dualFx.Texture2 = mask != null ? mask : white;

				Renderer.Instance.DrawUserPrimitives<FairyEngine.VertexPositionDualTexture>(
					PrimitiveType.TriangleStrip, dualVtx, 2, dualFx);

				// The lock overlay is drawn at scale 1.0, so it does not pulse with the photo.
				if (IsLocked(photoIndex)) {
					spriteRect = ThumbnailRect(indexOffset, 1.0f, horizontal);
					spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);
					spriteBatch.Draw(horizontal ? lockedHorizontal : lockedVertical, spriteRect, Color.White);
					spriteBatch.End();
				}
			}

			// Text is drawn only for the centre slot while idle, even if its thumbnail is null.
			if (indexOffset == 0 && moveDirection == 0) {
				DrawText(photos[photoIndex], spriteBatch, bigFont, smallFont, deviceScale);
			}
		}
		
		/// <summary>
		/// Description lines run downward from 93% of the height minus two line spacings, each
		/// centred. The title sits directly above where the first line starts. Line spacing is the
		/// height of "A" in the description font, times the scale.
		/// </summary>
		protected virtual void DrawText(Photo photo, SpriteBatch sprite, SpriteFont titleFont, SpriteFont descFont, float textScale)
		{
			string title = photo.Title;
			string[] desc = photo.Description;

			float LINE_SPACING = descFont.MeasureString("A").Y * textScale;

			var position = Vector2.Zero;
			position.Y = Renderer.Instance.DeviceHeight * 0.93f - 2 * LINE_SPACING;

			sprite.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);

			// Line spacing is wrong on platforms other than wp7, so we'll
			// have to incrementally draw strings for now
			if (desc != null) {			
				// A null line is left blank.
				foreach (var line in desc) {
					var lineDimensions = descFont.MeasureString(line ?? "") * textScale;
					position.X = Renderer.Instance.DeviceWidth / 2 - lineDimensions.X * 0.5f;
					sprite.DrawString(descFont, line ?? "", position, TextColor, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
					position.Y += LINE_SPACING;
				}
			}
			if (title != null) {
				var titleDimensions = titleFont.MeasureString(title) * textScale;
				position.Y = Renderer.Instance.DeviceHeight * 0.93f - 2 * LINE_SPACING - titleDimensions.Y;
				position.X = Renderer.Instance.DeviceWidth / 2 - titleDimensions.X * 0.5f;
				sprite.DrawString(titleFont, title, position, TextColor, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
			}
			sprite.End();

		}

		/// <summary>
		/// Each visible icon with a texture is drawn 1 pixel inside its rectangle on every side. It
		/// is tinted gold when current, white when enabled and gray otherwise. Slot 7 shows the buy
		/// texture while the current photo is locked.
		/// </summary>
		private void DrawIcons()
		{
			for (int i = 0; i < icons.Count; ++i) {
				if (IsIconVisible(i)) {
					Texture2D icon = Icon(i);
					if (icon != null) {
						var iconRect = IconRect(i);
						iconRect.Inflate(-1, -1);

						if (i == 7 && IsLocked(currentPhoto)) {
							icon = buy;
						}

						spriteBatch.Draw(icon, iconRect, (currentIcon == i) ? Color.Gold : (IsIconEnabled(i) ? Color.White : Color.Gray));
					}
				}
			}
		}

		private Rectangle IconRect(int index)
		{
			return ButtonHelper.IconRect(index);
		}
		
		#endregion
		
		private void ClickPhoto(Vector2 position)
		{
			// A click during a slide is ignored. Otherwise a click on a neighbour starts a move
			// toward it; if both rectangles hold the point, the right one wins.
			if (moveDirection != 0) {
				return;
			}
			
			int x = (int)position.X, y = (int)position.Y;
			if (leftPhotoRect.Contains(x, y)) {
				moveDirection = -1;
			}
			if (rightPhotoRect.Contains(x, y)) {
				moveDirection = 1;
			}
		}

		/// <summary>
		/// Returns the first index whose rectangle holds the point, whatever its icon's state, or
		/// -1 if there is none. UseIcon filters out null, hidden and disabled icons.
		/// </summary>
		private int TappedIcon(Vector2 position)
		{
			int x = (int)position.X, y = (int)position.Y;
			for (int i = 0; i < icons.Count; ++i) {
				var iconRect = IconRect(i);
				if (iconRect.Contains(x,y)) {
					return i;
				}
			}

			return -1;
		}
	}
}
