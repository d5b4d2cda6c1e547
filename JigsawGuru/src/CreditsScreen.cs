/*
 * Shows a credits screen on top of IconsMenu, with one icon, in slot 0, that leads to the main
 * menu. Select loads the logos and fonts on each visit and arms the Back debounce flag. Update
 * turns a new Back-key or B-button press into ClickIcon(0), which selects "MainMenu" through
 * GameScreenManager. Draw lays out the game logo, version text, company logo and credit lines as
 * fractions of the device size, scaling text by screen width over an 800 px base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using FairyEngine;

namespace JigsawGuru
{
	public class CreditsScreen : IconsMenu, IGameScreen
	{
		// ---------- constants ----------

		const Photo.Format iconFormat = Photo.Format.xnb;

		// ---------- variables ----------

		// content
		List<Photo> icons;
		Texture2D gameLogo;
		Texture2D companyLogo;
		Texture2D companyText;
		Texture2D freeText;
		SpriteBatch spriteBatch;
		/// <summary>
		/// Reused inside Draw for the game logo and then the company logo, and every field is
		/// rewritten each frame before use.
		/// </summary>
		Rectangle logoRect;
		SpriteFont font;
		SpriteFont smallFont;
		Color textColor;
		/// <summary>
		/// Passed by reference to InputHelpers.NoRepeatToggle in Update, which keeps it in step
		/// with whether Back or B is down, so the flag carries the key state from frame to frame.
		/// </summary>
		bool backspaceKeyPressed;

		// ---------- construction ----------

		public CreditsScreen ()
		{
			List<Photo> lst = new List<Photo> ();

			// ClickIcon reacts only to index 0, so this entry is the screen's only working button.
			lst.Add (new Photo ("textures/mainmenu", null, iconFormat));
			// Only slot 0 is used; the other slots stay empty.
			lst.Add (null);
			lst.Add (null);
			lst.Add (null);
			lst.Add (null);
			lst.Add (null);
			lst.Add (null);
			lst.Add (null);

			this.icons = lst;
		}

		// ---------- IGameScreen interface ----------

		public override string Name {
			get {
				return "CreditsScreen";
			}
		}

		// ---------- IconsMenu interface ----------

		protected override List<Photo> InitializeIcons ()
		{
			return this.icons;
		}

		protected override bool IsIconVisible (int icon)
		{
			return true;
		}

		protected override bool IsIconEnabled (int icon)
		{
			return true;
		}

		public override void Select (object[] args)
		{
			base.Select (args);
			// Treat Back as already held so that the press that opened this screen does not leave
			// it.
			this.backspaceKeyPressed = true;

			// These textures are loaded again on every Select, unlike the sprite batch below.
			this.gameLogo = Renderer.Instance.LoadTexture (this.contentMgr, "textures/jigsawlogo", ".png");
			this.companyLogo = Renderer.Instance.LoadTexture (this.contentMgr, "textures/fairyenginelogo", ".png");
			this.companyText = Renderer.Instance.LoadTexture (this.contentMgr, "textures/fairyenginetext", ".png");
			this.freeText = Renderer.Instance.LoadTexture (this.contentMgr, "textures/free", ".png");
			// One sprite batch serves every visit.
			if (this.spriteBatch == null)
				this.spriteBatch = Renderer.Instance.CreateSpriteBatch ();
			this.font = Renderer.Instance.LoadFont (contentMgr, "fonts/wascoSansBold20");
			this.smallFont = Renderer.Instance.LoadFont (contentMgr, "fonts/wascoSansBold12");
			// Draw sets every field of this rectangle before drawing, so the empty value here is
			// never drawn.
			this.logoRect = new Rectangle ();
			// Dark brown, the same RGB that FlickMenu uses for its text colour.
			this.textColor = new Color (66, 30, 0);
		}

		protected override string BackgroundImageFile {
			get {
				return "textures/menubackground";
			}
		}

		protected override string BackgroundImageExtension {
			get {
				return ".jpg";
			}
		}

		protected override void ClickIcon (int icon)
		{
			// Any index other than 0 falls to default and does nothing.
			switch (icon) {
			default:
				return;
			case 0: // main menu
				this.GoToNextScreen ();
				return;
			}
		}

		public override IGameScreen GoToNextScreen ()
		{
			// ClickIcon ignores the returned screen; the switch itself happens inside
			// GameScreenManager.Select.
			return GameScreenManager.Instance.Select ("MainMenu", null);
		}

		public override void Update (float deltaTime, KeyboardState kbState, 
							GamePadState padState, TouchCollection touchState)
		{
			bool backPressed = kbState.IsKeyDown (Keys.Back) || padState.Buttons.B == ButtonState.Pressed;
			bool repeated = false;
			// A new press routes through ClickIcon(0) rather than GoToNextScreen, so keyboard,
			// gamepad and icon all share one exit path.
			if (InputHelpers.NoRepeatToggle(backPressed, ref this.backspaceKeyPressed, ref repeated)) {
				this.ClickIcon (0);
			}

			// This still runs in the frame the Back press switches screens, after the switch has
			// been requested.
			base.Update (deltaTime, kbState, padState, touchState);
		}

		public override void Draw ()
		{
			// The base draws first and this batch is begun afterwards, so everything below lands
			// on top of it.
			base.Draw ();

			this.spriteBatch.Begin (
				SpriteSortMode.Deferred
				, BlendState.NonPremultiplied
				, SamplerState.LinearClamp
				, DepthStencilState.Default
				, RasterizerState.CullNone);

			// Text and the company logo scale with width; for example, a 1280 px wide device gives
			// 1.6.
			float scale = Renderer.Instance.DeviceWidth / 800.0f;
			this.logoRect.X = (int)(Renderer.Instance.DeviceWidth * 0.05f);
			this.logoRect.Y = (int)(Renderer.Instance.DeviceHeight * 0.09f);
			// At 800 px wide the logo starts at X 40 with width 720, so a 1024x512 texture gets
			// height 720*512/1024 = 360; multiplying before dividing keeps the integer result
			// exact.
			this.logoRect.Width = (int)(Renderer.Instance.DeviceWidth * 0.9f);
			// Logo height follows the texture's aspect ratio at 90% of screen width.
			this.logoRect.Height = this.logoRect.Width * this.gameLogo.Height / this.gameLogo.Width;
			this.spriteBatch.Draw (this.gameLogo, this.logoRect, Color.White);

			string version = "version 1.0";
			Vector2 size = this.smallFont.MeasureString (version);
			Vector2 pos = Vector2.Zero;
			// MeasureString gives the unscaled size, so it is multiplied by scale before halving
			// to centre the text.
			pos.X = Renderer.Instance.DeviceWidth * 0.5f - size.X * 0.5f * scale;
			// Version text sits at 90% of the logo's height, over its lower part.
			pos.Y = this.logoRect.Y + this.logoRect.Height * 0.9f;
			this.spriteBatch.DrawString (
				this.smallFont,
				version,
				pos,
				this.textColor,
				0,
				Vector2.Zero,
				scale,
				SpriteEffects.None,
				0
			);

			// logoRect is reused for a 150-pixel square, scaled, anchored to the bottom-right at
			// 95% and 90% of the screen.
			this.logoRect.Width = (int)(150f * scale);
			this.logoRect.Height = (int)(150f * scale);
			this.logoRect.X = (int)(Renderer.Instance.DeviceWidth * 0.95f) - this.logoRect.Width;
			// At 800x480 with scale 1 this gives a 150 px square at X 760-150 = 610 and Y 432-150
			// = 282.
			this.logoRect.Y = (int)(Renderer.Instance.DeviceHeight * 0.9f) - this.logoRect.Height;
			this.spriteBatch.Draw (this.companyLogo, this.logoRect, Color.White);
			// The text texture is drawn over the logo in the same rectangle, tinted with
			// textColor.
			this.spriteBatch.Draw (this.companyText, this.logoRect, this.textColor);

			// Credit rows sit 8% of the height apart, from 46% to 70%, leaving room for the two
			// smaller thank-you lines at 82% and 86%.
			DrawCreditLine (0.46f, "Programming -", " Terry Holt", scale);
			DrawCreditLine (0.54f, "Art -", " Jamie Lane", scale);
			DrawCreditLine (0.62f, "Music -", " Chris Dale", scale);
			DrawCreditLine (0.70f, "Sound Effects -", " Robin Hale", scale);
			DrawSpecialThanks (scale);

			// Deferred sorting draws in call order, so later sprites, such as the text over the
			// company logo, cover earlier ones.
			this.spriteBatch.End ();
		}

		/// <summary>
		/// The role is right-aligned to the screen centre and the name starts at the centre; the
		/// name strings begin with a space, which gives the gap between them.
		/// </summary>
		void DrawCreditLine (float yPos, string task, string person, float scale)
		{
			Vector2 size = this.font.MeasureString (task);
			Vector2 pos = Vector2.Zero;
			// The role ends at the screen centre and the name starts there, so all lines align on
			// the centre.
			pos.X = Renderer.Instance.DeviceWidth * 0.5f - size.X * scale;
			// yPos is a fraction of the device height, not a pixel value.
			pos.Y = Renderer.Instance.DeviceHeight * yPos;
			spriteBatch.DrawString (
				this.font,
				task,
				pos,
				this.textColor,
				0,
				Vector2.Zero,
				scale,
				SpriteEffects.None,
				0
			);
			pos.X = Renderer.Instance.DeviceWidth * 0.5f;
			spriteBatch.DrawString (
				this.font,
				person,
				pos,
				this.textColor,
				0,
				Vector2.Zero,
				scale,
				SpriteEffects.None,
				0
			);
		}

		/// <summary>
		/// Both lines are centred on their own measured widths and drawn in black rather than
		/// textColor.
		/// </summary>
		void DrawSpecialThanks (float scale)
		{
			string text = "Special Thanks: Pat Morgan, Lee Carter, Dana Brooks";
			Vector2 size = this.smallFont.MeasureString (text);
			Vector2 pos = Vector2.Zero;
			pos.X = Renderer.Instance.DeviceWidth * 0.5f - size.X * 0.5f * scale;
			pos.Y = Renderer.Instance.DeviceHeight * 0.82f;
			spriteBatch.DrawString (
				this.smallFont,
				text,
				pos,
				Color.Black,
				0,
				Vector2.Zero,
				scale,
				SpriteEffects.None,
				0
			);
			text = "Kim Fisher, Sam Parker-Reed, Jordan Blake";
			// Each line is measured again because its centred X depends on its own width.
			size = this.smallFont.MeasureString (text);
			pos.X = Renderer.Instance.DeviceWidth * 0.5f - size.X * 0.5f * scale;
			pos.Y = Renderer.Instance.DeviceHeight * 0.86f;
			spriteBatch.DrawString (
				this.smallFont,
				text,
				pos,
				Color.Black,
				0,
				Vector2.Zero,
				scale,
				SpriteEffects.None,
				0
			);
		}
	}
}
