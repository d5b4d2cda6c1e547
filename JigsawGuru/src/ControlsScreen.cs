using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

using FairyEngine;

namespace JigsawGuru
{
	/// <summary>
	/// A screen that looks very similar to HelpScreen, which shows how to manipulate a puzzle.
	/// </summary>
	public class ControlsScreen : IconsMenu, IGameScreen
	{
		// This is an error check.
		const Photo.Format iconFormat = Photo.Format.Icon;
						
		/// <summary>
		/// The position of each icon matters: ClickIcon treats index 0 as back and index 7 as next
		/// tip.
		/// </summary>
		List<Photo>		icons;
		IGameScreen		parentScreen;
		bool			backspaceKeyPressed;
		
		// Stuff to draw text.
		SpriteBatch 	spriteBatch;
		SpriteFont 		font;
		SpriteFont 		smallFont;
		Color			textColor;
		float 			deviceScale;

		// Image of the Xbox controller.
		Texture2D		xboxController;
		Rectangle		controllerRect;

		// Tips
		string[]		tips;
		// Tip is separated into two lines.
		string[]		tipLines;   
		int				currentTip;

		/// <summary>
		/// Returns the name of this screen.
		/// </summary>
		public override string Name { get { return "ControlsScreen"; } }
	
		/// <summary>
		/// Returns the name of the parrent screen.
		/// </summary>
		/// <value>The name of the parent.</value>
		public override string ParentName 
		{ 
			get 
			{ 
				if (parentScreen == null) return null; 

				return parentScreen.Name; 
			} 
		}

		/// <summary>
		/// Initializes the icons.
		/// </summary>
		protected override List<Photo> InitializeIcons() { return icons; }
	
		/// <summary>
		/// Determines if an icon is visible.
		/// </summary>
		/// <returns><c>true</c> if is icon visible the specified i; otherwise, <c>false</c>.</returns>
		protected override bool IsIconVisible(int icon)
		{
			return true;
		}
			
		/// <summary>
		/// Determines if an icon is enabled.
		/// </summary>
		/// <returns><c>true</c> if is icon enabled the specified i; otherwise, <c>false</c>.</returns>
		protected override bool IsIconEnabled(int icon)
		{
			return true;
		}

		/// <summary>
		/// A function used when the menu is selected.
		/// </summary>
		/// <param name="args">Array of objects.</param>
		public override void Select(object[] args)
		{	
			base.Select(args);
			// On entry the key counts as already pressed, so a Back or B carried over from the
			// previous screen is not taken as a new press.
			backspaceKeyPressed = true;
			// The parent is cleared on each entry so an old one is not reused. With no arguments,
			// back goes to MainMenu.
			parentScreen = null;
			
			// See if we are getting a back screen.
			if (args != null && args.Length >= 1)
				parentScreen = args[0] as IGameScreen;
			
			// Load resources
			spriteBatch = Renderer.Instance.CreateSpriteBatch();
			font = Renderer.Instance.LoadFont(contentMgr, "fonts/wascoSansBold20");
			smallFont = Renderer.Instance.LoadFont(contentMgr, "fonts/wascoSansBold14");
			textColor = new Color(66, 30, 0);

			int deviceWidth = Renderer.Instance.DeviceWidth;
			int deviceHeight = Renderer.Instance.DeviceHeight;
			
			// For the purpose of drawing text
			deviceScale = deviceWidth / 800.0f;

			// Load the controller texture.
			xboxController = Renderer.Instance.LoadTexture(contentMgr, "textures/xboxcontroller", ".png");

			// The controller image is stretched to a centred box of 80% of the screen: at 1280x720
			// that is (128, 72, 1024, 576).
			int x = (int)(deviceWidth * 0.10f);
			int y = (int)(deviceHeight * 0.10f);
			int w = (int)(deviceWidth * 0.80f);
			int h = (int)(deviceHeight * 0.80f);
			controllerRect = new Rectangle(x, y, w, h);

			// Get some randomness going into the next tip.
			int time = (int)DateTime.Now.Ticks;
			time = (time < 0) ? -time : time;
			Random rand = new Random(time);

			// And randomly cycle.
			NewTip(rand.Next(tips.Length));
		}
		
		/// <summary>
		/// Initializes a new tip.
		/// </summary>
		private void NewTip(int newTip)
		{
			// This wraps only past the end: with 7 tips, the next tip after index 6 is 0.
			currentTip = (newTip >= tips.Length) ? 0 : newTip;
			// Each '|' starts a new line, so tip #2 draws as three lines.
			tipLines = tips[currentTip].Split(new char[] {'|'});
		}

		/// <summary>
		/// Gets the background image file photo.
		/// </summary>
		/// <value>The background image.</value>
		protected override string BackgroundImageFile { get { return "textures/menubackground"; } }

		/// <summary>
		/// Gets the background image extension.
		/// </summary>
		/// <value>The background extention.</value>
		protected override string BackgroundImageExtension { get { return ".jpg"; } }

		/// <summary>
		/// A function used to when a specfic icon is clicked.
		/// </summary>
		/// <param name="icon">Icon.</param>
		protected override void ClickIcon(int icon)
		{
			switch (icon)
			{
				// Icon 0 is the back icon added first in the constructor.
				case 0:
				{
					GoToNextScreen();
					break;
				}

				// Icon 7 is the next-tip icon, the last of the eight slots.
				case 7:
				{
					NewTip(currentTip+1);
					break;
				}
			}
		}

		/// <summary>
		/// Goes to the next screen.
		/// </summary>
		/// <returns>The next screen.</returns>
		public override IGameScreen GoToNextScreen()
		{
			if (parentScreen == null)
				return GameScreenManager.Instance.Select("MainMenu", null);
				
			return GameScreenManager.Instance.Select(parentScreen.Name, null);
		}
		
		/// <summary>
		/// Updates this screen.
		/// </summary>
		/// <param name="deltaTime">Delta time.</param>
		/// <param name="kbState">Keyboard state.</param>
		/// <param name="padState">Game pad state.</param>
		/// <param name="touchState">Touch collection.</param>
		public override void Update(float deltaTime, 
		                            KeyboardState kbState, 
		                            GamePadState padState,
		                            TouchCollection touchState)
		{
			// A single backspace.
			bool toggled = false;
			// Pad B does the same as Backspace. toggled is not used after the call.
			if (InputHelpers.NoRepeatToggle(kbState.IsKeyDown(Keys.Back) || 
			                                padState.Buttons.B == ButtonState.Pressed, 
			                                ref backspaceKeyPressed,
			                                ref toggled))
			{
				ClickIcon(0);
			}

			base.Update(deltaTime, kbState, padState, touchState);
		}
		
		/// <summary>
		/// Draws this screen.
		/// </summary>
 		public override void Draw()
		{
			base.Draw();

			spriteBatch.Begin(SpriteSortMode.Deferred, 
                              BlendState.NonPremultiplied, 
							  SamplerState.LinearClamp, 
							  DepthStencilState.Default, 
							  RasterizerState.CullNone);
			
			spriteBatch.Draw(xboxController, controllerRect, Color.White);

			DrawTip();
			spriteBatch.End();
		}

		private void DrawTip()
		{
			// The line height is the height of "A" times the text scale.
			float lineHeight = smallFont.MeasureString("A").Y * deviceScale;
			// The block starts three line heights above 90% of the screen height. With 20-pixel
			// lines at 720 high, that is 648 - 60 = 588.
			float y = Renderer.Instance.DeviceHeight * 0.9f;
			y -= 3 * lineHeight;
			
			foreach (string tipText in tipLines)
			{
				var size = smallFont.MeasureString(tipText) * deviceScale;
				var position = Vector2.Zero;
				// Each line is centred on its own scaled width.
				position.X = Renderer.Instance.DeviceWidth / 2 - size.X * 0.5f;
				position.Y = y;

				spriteBatch.DrawString(smallFont, tipText, position, textColor, 0, 
						Vector2.Zero, deviceScale, SpriteEffects.None, 0);

				y += lineHeight;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JigsawGuru.ControlsScreen"/> class.
		/// </summary>
		public ControlsScreen()
		{
			// Creating the list of photos.
			List<Photo>		photos = new List<Photo>();

			// The six nulls keep the next-tip icon at index 7.
			photos.Add(new Photo("textures/back", null, iconFormat));
			photos.Add(null);
			photos.Add(null);
			photos.Add(null);
			photos.Add(null);
			photos.Add(null);
			photos.Add(null);
			photos.Add(new Photo("textures/nexttip", null, iconFormat));

			icons = photos;

			// '|' marks line breaks. DrawTip leaves room for three lines above the 90% mark.
			tips = new [] {
						"Tip #1: Go to the Help menu|to sort the browser|at any time during a game",
						"Tip #2: If a puzzle looks finished|"+
							" but the game continues,|use the Show Misplaced help",   
						"Tip #3: If a piece is not in the right place,|why not put it back|in the browser?",
						"Tip #4: You can save your game|whenever you want|from the pause menu",
						"Tip #5: When a puzzle is completed,|the corresponding saved game|is deleted",
						"Tip #6: You can rotate a piece|while moving it",
						"Tip #7: Hold A without moving|to select a group of pieces|attached together"};
		}
	}
}
