using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using FairyEngine;

namespace JigsawGuru
{
	/// <summary>
	/// A screen that shows blinking "press Start" text next to the Start button image.
	/// </summary>
	public class StartMenu : IconsMenu, IGameScreen
	{
		// Stuff.
		List<Photo>		icons;

		// Text to display
		readonly string		pressStart;

		SpriteBatch 	spriteBatch;
		SpriteFont 		font;

		// Location and color.
		Vector2 		textPosition;
		Color			textColor;
		float			colorAngle;
		float			textScale;

		// Button A texture and rectangle.
		Rectangle		startRect;
		Texture2D		startButton;

		// For ShowStorageSelector.
		Game		game;
		bool		padSelected;
		bool		deviceReady;

		/// <summary>
		/// Returns the name of this screen.
		/// </summary>
		public override string Name { get { return "StartMenu"; } }

		/// <summary>
		/// Initializes the icons.
		/// </summary>
		protected override List<Photo> InitializeIcons() { return icons; }

		/// <summary>
		/// Gets the background image file photo.
		/// </summary>
		/// <value>The background image.</value>
		protected override string BackgroundImageFile { get { return "textures/jigsaw"; } }

		/// <summary>
		/// Gets the background image extension.
		/// </summary>
		/// <value>The background extention.</value>
		protected override string BackgroundImageExtension { get { return ".jpg"; } }

		/// <summary>
		/// Determines if an icon is visible.
		/// </summary>
		/// <returns><c>true</c> if is icon visible the specified i; otherwise, <c>false</c>.</returns>
		protected override bool IsIconVisible(int icon)
		{
			return false;
		}
		
		/// <summary>
		/// Determines if an icon is enabled.
		/// </summary>
		/// <returns><c>true</c> if is icon enabled the specified i; otherwise, <c>false</c>.</returns>
		protected override bool IsIconEnabled(int icon)
		{
			return false;
		}

		/// <summary>
		/// A function used to when a specfic icon is clicked.
		/// </summary>
		/// <param name="icon">Icon.</param>
		protected override void ClickIcon(int icon)
		{
		}

		/// <summary>
		/// A function used when the menu is selected.
		/// </summary>
		/// <param name="args">Array of objects.</param>
		public override void Select(object[] args)
		{
			base.Select(args);

			// The first object is the game, for initialization.
			game = (Game)args[0];
		
			// Load resources
			spriteBatch = Renderer.Instance.CreateSpriteBatch();
			font = Renderer.Instance.LoadFont(contentMgr, "fonts/wascoSansBold20");
			startButton  = Renderer.Instance.LoadTexture(contentMgr, "textures/xboxstart", ".png");

			textColor = new Color(66, 30, 0, 255);

			colorAngle = 0;
			textScale = 2.0f;

			// Calcuate the width and height.
			var size = font.MeasureString(pressStart) * textScale;
			textPosition.X = (Renderer.Instance.DeviceWidth - size.X) * 0.5f;
			textPosition.Y = Renderer.Instance.DeviceHeight * 0.75f;

			// Calculate pad rectangle.
			startRect = new Rectangle();
			// The button goes just right of the text and is two thirds of the text height. Its
			// width keeps the texture's aspect ratio.
			startRect.X = (int)(textPosition.X + size.X);
			startRect.Y = (int)(textPosition.Y + size.Y*0.1f);
			startRect.Height = (int)(size.Y / 1.5f);
				
			// Middle it to make it look better.
			startRect.Width = (startRect.Height * startButton.Width) / startButton.Height;
			// Text and button both shift left by half the button width, so the pair is centred.
			// With 400-wide text on 1280, the text starts at 440. A 40x40 button then puts the
			// text at 420 and the button at 820.
			textPosition.X -= (startRect.Width * 0.5f);
			startRect.X -= startRect.Width/2;
			
			// These are reset so every visit waits again for a pad and storage.
			padSelected = false;
			deviceReady = false;
		}

		/// <summary>
		/// Updates this screen.
		/// </summary>
		/// <param name="deltaTime">Delta time.</param>
		/// <param name="kbState">Keyboard state.</param>
		/// <param name="padState">Game pad state.</param>
		/// <param name="touchState">Touch collection.</param>
		public override void Update(float deltaTime, KeyboardState kbState, GamePadState padState,
			TouchCollection touchState)
		{
			// Thi is used to animate the font.
			float color = (float)Math.Sin(colorAngle);
			// Alpha pulses between 0 and 255. At 5 radians per second, one cycle takes about 1.26
			// s.
			color = (color + 1) * 0.5f;
			textColor.A = (byte)(color * 255);
			// WrapAngle keeps the angle between -π and π so it never grows.
			colorAngle = MathHelper.WrapAngle(colorAngle + 5.0f * deltaTime);
			
			if (!padSelected)
			{
				// Check enabled controllers attached to the device.
				for (PlayerIndex playerIndex = PlayerIndex.One; playerIndex <= PlayerIndex.Four; playerIndex++)
				{
					GamePadState state = GamePad.GetState(playerIndex);
					
					GamePadButtons buttons = state.Buttons;
					if (buttons.Start == ButtonState.Pressed || buttons.A == ButtonState.Pressed)
					{
						GuideHelpers.Player = playerIndex;
						padSelected = true;

						ShowStorageSelector();
					}
				}
			}
			else
				deviceReady = Serializer.Instance.IsReady;

			if (deviceReady)
			{
				// Settings load and music start just before leaving this screen, so they happen
				// once per visit.
				SettingsAndMusic();
				GameScreenManager.Instance.Select("MainMenu", null);
			}

			base.Update(deltaTime, kbState, padState, touchState);
		}

		// Show the storage stuff.
		private void ShowStorageSelector()
		{
			Serializer.Instance.Initialize(game);
		}

		// Read the settings, and apply the music and sound volume, and plays the song.
		private void SettingsAndMusic()
		{
			Settings settings = new Settings();

			// If loading fails, the defaults from new Settings() stay in use.
			try {
				settings.Load();
			} catch { /* Just use the default setting if not exist or corrupted. */ }

			// apply the volume to the sound playback.
			SoundPlayer.Instance.MusicVolume = settings.MusicVolume;
			SoundPlayer.Instance.SfxVolume = settings.SfxVolume;

			// start playing the first song
			SoundPlayer.Instance.PlayFirstSong(contentMgr, false /* ShowTrialSplash */);
		}

		/// <summary>
		/// Draws this screen.
		/// </summary>
		public override void Draw()
		{
			base.Draw();

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, 
                              SamplerState.LinearClamp, DepthStencilState.None, 
                              RasterizerState.CullNone);

			// Orignal blinking text.
			spriteBatch.DrawString(font, pressStart, textPosition, textColor, 0, 
						Vector2.Zero, textScale, SpriteEffects.None, 0);

			// And draw the start button.
			spriteBatch.Draw(startButton, startRect, Color.White);

			spriteBatch.End();
		}

		// Constructor.
		public StartMenu()
		{
			List<Photo>		photos = new List<Photo>();
			// All eight slots are empty, and no icon is visible or enabled, so only the pads move
			// this screen on.
			photos.Add(null);
			photos.Add(null);
			photos.Add(null);
			photos.Add(null);
			photos.Add(null);
			photos.Add(null);
			photos.Add(null);
			photos.Add(null);
			icons = photos;

			// The trailing spaces are measured too, which leaves a gap before the button image.
			pressStart = "press Start  ";
		}
	}
}
