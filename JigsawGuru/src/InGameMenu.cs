/*
 * Pause menu shown over a running puzzle, with a row of icons for resume, save, help, settings,
 * controls, buy and main menu, plus the elapsed time and rotating gameplay tips. Select receives
 * the puzzle's background texture, the PuzzleScreen and the elapsed time, then loads fonts and
 * textures and lays out the tip tap areas. Update handles the Start button, advances tips every
 * ten seconds and then defers to the base menu. Saving checks for an existing save, asks for
 * confirmation through GameScreenManager callbacks, then reports success or failure.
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
	public class InGameMenu : IconsMenu, IGameScreen
	{
		// ---------- constants ----------

		const Photo.Format iconFormat = Photo.Format.xnb;

		// ---------- variables ----------

		// content
		List<Photo> icons;
		/// <summary>
		/// Set from args[1] in Select; saving and the help menu both go through it, and save does
		/// nothing while it is null.
		/// </summary>
		PuzzleScreen puzzleScreen;
		readonly string[] mainMenuText = {
			"Any unsaved progress",
			"will be lost.",
			"Are you sure",
			"you want to go back",
			"to the main menu?"
		};
		readonly string[] savedText = {
			"Game saved" 
		};
		readonly string[] saveFailedText = {
			"An error occurred",
			"while saving the game.",
			"Please try again."
		};
		/// <summary>
		/// Used when no preview picture of the existing save can be built; overwriteText1 and
		/// overwriteText2 go above and below such a picture.
		/// </summary>
		readonly string[] overwriteText = {
			"There is already",
			"a saved game",
			"for this picture.",
			"Are you sure",
			"you want to overwrite it?"
		};
		readonly string[] overwriteText1 = {
			"There is already a saved game",
			"for this picture:"
		};
		readonly string[] overwriteText2 = {
			"Are you sure",
			"you want to overwrite it?"
		};
		/// <summary>
		/// Built in Select from args[2] with the "Elapsed Time: " prefix and drawn centered near
		/// the top.
		/// </summary>
		string chrono;
		SpriteFont font, smallFont;
		Rectangle timeRect;
		SpriteBatch spriteBatch;
		Texture2D white;
		Color timeBkgdColor;
		Color textColor;
		/// <summary>
		/// Previous Start-button state passed by reference to InputHelpers.NoRepeatToggle in
		/// Update; Select sets it to true each time the menu opens.
		/// </summary>
		bool startPressed;
		/// <summary>
		/// Ratio of device width to an 800-pixel layout, applied to all text: a 480-wide device
		/// gives 0.6.
		/// </summary>
		float deviceScale;
		Texture2D menuBackground;
		SavedGameInfo savedGameInfo;
		/// <summary>
		/// Each '|' marks a line break; NewTip splits the chosen tip into tipLines.
		/// </summary>
		string[] tips = {
			"Tip #1: Tap a piece|to rotate it|on the board|or in the browser",
			"Tip #2: Flick the browser|left and right|to see other pieces",
			"Tip #3: Flick the browser|up and down|to see what's under it|or close it",
			"Tip #4: Tap the|checkerboard icon|to hide or show|the picture",
			"Tip #5: Pinch the board|to zoom in and out",
			"Tip #6: Drag the board|by putting your finger|where there is no piece",
			"Tip #7: Hold your finger|on a piece|to also select|those attached to it",
			"Tip #8: Tap the target icon|to center the board|and reset the zoom level",
			"Tip #9: Double tap the target|to center the board|and use the second|default zoom level",
			"Tip #10: Add your|own pictures|with the Add Picture icon|in the Select Picture screen",
			"Tip #11: Use the Help menu|to sort the browser|at any time|during a game",
			"Tip #12: If a puzzle|looks finished but|the game continues,|use the Show Misplaced help",
			"Tip #13: If a piece|is not in the right place,|why not put it back|in the browser?",
			"Tip #14: You can save|your game|whenever you want|from this pause menu",
			"Tip #15: When a puzzle|is completed,|the corresponding|saved game is deleted",
			"Tip #16: Tap these tips|on the left or the right|to see the previous|or next tip"
		};
		string[] tipLines;
		/// <summary>
		/// Starts at -1 so the first Select shows tip 0; each later opening continues with the
		/// following tip.
		/// </summary>
		int currentTip = -1;
		Rectangle nextTipRect;
		Rectangle prevTipRect;
		const float tipTimeLimit = 10.0f;
		float tipTime;

		// ---------- construction ----------

		public InGameMenu ()
		{
			// List position is the icon index used by ClickIcon, IsIconVisible and CurrentIcon, so
			// the order must match the switch. Slot 5 holds null and has no action.
			List<Photo> lst = new List<Photo> ();

			lst.Add (new Photo ("textures/resume", null, iconFormat));
			lst.Add (new Photo ("textures/save", null, iconFormat));
			lst.Add (new Photo ("textures/help", null, iconFormat));
			lst.Add (new Photo ("textures/settings", null, iconFormat));
			lst.Add (new Photo ("textures/controls", null, iconFormat));
			lst.Add (null);
			lst.Add (new Photo ("textures/buy", null, iconFormat));
			lst.Add (new Photo ("textures/mainmenu", null, iconFormat));

			this.icons = lst;
		}

		// ---------- IGameScreen interface ----------

		public override string Name {
			get {
				return "InGameMenu";
			}
		}

		// ---------- IconsMenu interface ----------

		protected override List<Photo> InitializeIcons ()
		{
			return this.icons;
		}

		protected override bool IsIconVisible (int icon)
		{
			// Only the buy icon at index 6 depends on state; it is visible only in trial mode.
			if (icon != 6)
				return true;
			else
				return GuideHelpers.IsTrialMode;
		}

		protected override bool IsIconEnabled (int icon)
		{
			return true;
		}

		public override void Select (object[] args)
		{
			base.Select (args);

			this.startPressed = true;

			// Arguments are positional: [0] background texture, [1] PuzzleScreen, [2] elapsed
			// time. Missing entries keep earlier values, and entries of the wrong type become null
			// through 'as'.
			if (args != null) {
				if (args.Length >= 1) {
					this.BackgroundImage = args [0] as Texture2D;
				}
				if (args.Length >= 2) {
					this.puzzleScreen = args [1] as PuzzleScreen;
				}
				if (args.Length >= 3) {
					this.chrono = "Elapsed Time: " + args [2];
				}
			}

			this.font = Renderer.Instance.LoadFont (this.contentMgr, "fonts/wascoSansBold20");
			this.smallFont = Renderer.Instance.LoadFont (this.contentMgr, "fonts/wascoSansBold14");
			this.timeRect = new Rectangle (0, 0, Renderer.Instance.DeviceWidth, Renderer.Instance.DeviceHeight);
			this.spriteBatch = Renderer.Instance.CreateSpriteBatch ();
			this.white = Renderer.Instance.LoadTexture (this.contentMgr, "textures/white");
			this.timeBkgdColor = new Color (0.2f, 0.2f, 0.2f, 0.75f);
			this.textColor = new Color (66, 30, 0);
			this.menuBackground = Renderer.Instance.LoadTexture (this.contentMgr, "textures/menubackground", ".jpg");
			deviceScale = Renderer.Instance.DeviceWidth / 800.0f;
			// Opening the menu moves to the next tip and restarts its ten-second timer.
			NewTip (currentTip + 1);
			// The tip area is split at the horizontal center of icon 2. prevTipRect runs from icon
			// 1's left edge to that center, and nextTipRect runs from the center to icon 3's right
			// edge. With icons at X=100, 250 and 400, each 100 wide, the split is at 300: previous
			// covers 100–300 and next covers 300–500.
			Rectangle helpRect = ButtonHelper.IconRect (2);
			int bounds = helpRect.X + helpRect.Width / 2;
			prevTipRect = ButtonHelper.IconRect (1);
			prevTipRect.Width = bounds - prevTipRect.X;
			nextTipRect = ButtonHelper.IconRect (3);
			nextTipRect.Width = nextTipRect.X + nextTipRect.Width - bounds;
			nextTipRect.X = bounds;
		}

		void NewTip (int newTip)
		{
			this.currentTip = newTip;
			// Wraps both ways: one step back from tip 0 gives the last tip, and one step past the
			// last gives tip 0.
			if (currentTip < 0)
				currentTip = tips.Length - 1;
			if (currentTip >= tips.Length)
				currentTip = 0;
			this.tipLines = tips [currentTip].Split ('|');
			this.tipTime = 0;
		}

		protected override string BackgroundImageFile {
			get {
				return null;
			}
		}

		protected override string BackgroundImageExtension {
			get {
				return null;
			}
		}

		protected override void ClickIcon (int icon)
		{
			// Indices follow the constructor's list; slot 5 and any unknown index do nothing.
			switch (icon) {
			default:
				return;
			case 0: // resume
				GameScreenManager.Instance.Select ("PuzzleScreen", null);
				return;
			case 1: // save
				if (this.puzzleScreen != null)
					this.SaveGame ();
				return;
			case 2: // help
				GoToNextScreen ();
				return;
			case 3: // settings
				GoToNextScreen ("SettingsScreen");
				return;
			case 4: // controls
				GoToNextScreen ("ControlsScreen");
				return;
			case 6: // buy
				if (GuideHelpers.IsTrialMode)
					GuideHelpers.ShowMarketplace ();
				break;
			case 7: // main menu
				// Leaving asks first because unsaved progress is lost; only the confirm callback
				// switches to the main menu.
				GameScreenManager.Instance.RequestConfirmation (this.mainMenuText, null, null, this.MainMenuConfirmed, this.MainMenuCancelled);
				break;
			}
		}

		public override IGameScreen GoToNextScreen ()
		{
			return GameScreenManager.Instance.Select ("HelpMenu", new object[] { this.puzzleScreen });
		}

		public override IGameScreen GoToNextScreen (string nextScreen)
		{
			// Settings and controls receive this menu as their argument; any other name falls
			// through to the base behaviour.
			if (nextScreen == "SettingsScreen" || nextScreen == "ControlsScreen")
				return GameScreenManager.Instance.Select (nextScreen, new object[] { this });
			return base.GoToNextScreen (nextScreen);
		}

		void SaveGame ()
		{
			bool saveExists = false;
			try {
				saveExists = this.puzzleScreen.SaveGameExists ();
			} catch {
				this.OverwriteConfirmed (null);
				return;
			}
			if (saveExists) {
				// Cleared first so that a failed load leaves null rather than info from an earlier
				// save. LoadSavedGameInfo fills it from the stream.
				this.savedGameInfo = null;
				// The info file is named after the puzzle's photo file with ".info.xml" appended.
				string infoFileName = this.puzzleScreen.PhotoFileName () + ".info.xml";
				try {
					Serializer.Instance.Load (ApplicationHelpers.ApplicationShortName, 
					                          infoFileName, 
					                          this.LoadSavedGameInfo);
				} catch {
					// savedGameInfo stays null, so the text-only confirmation below asks.
				}
				Photo photo = this.savedGameInfo != null ? this.savedGameInfo.CreatePhoto () : null;
				if (photo != null) {
					// "photos/lake" becomes "lake.shot", and the file checked is "lake.shot.jpg".
					string screenshotFileName = this.savedGameInfo.PhotoName.Replace ("photos/", "") + ".shot";
					try {
						// Any failure while checking for or reading the screenshot falls back to
						// loading the picture itself from content.
						if (Serializer.Instance.FileExists (ApplicationHelpers.ApplicationShortName, screenshotFileName + ".jpg")) {
							try {
								photo.LoadScreenshot (screenshotFileName, Photo.Format.jpeg);
							} catch {
								photo.Load (this.contentMgr);
							}
						} else
							photo.Load (this.contentMgr);
					} catch {
						photo.Load (this.contentMgr);
					}
					GameScreenManager.Instance.RequestConfirmation (this.overwriteText1,
					                                               photo,
					                                               this.overwriteText2, 
					                                               this.OverwriteConfirmed, 
					                                               this.OverwriteCancelled);
				} else
					GameScreenManager.Instance.RequestConfirmation (this.overwriteText, 
						null, 
						null, 
						this.OverwriteConfirmed, 
						this.OverwriteCancelled);
			} else
				this.OverwriteConfirmed (null);
		}

		void LoadSavedGameInfo (System.IO.Stream stream)
		{
			this.savedGameInfo = SavedGameInfo.Load (stream);
		}

		void OverwriteConfirmed (object[] userParams)
		{
			// Shared by the direct path and the confirm button; userParams is not used. The result
			// message is given only an OK callback.
			bool saveOK = this.puzzleScreen.SaveGame ();

			string[] text = saveOK ? this.savedText : this.saveFailedText;

			GameScreenManager.Instance.RequestConfirmation (text, null, null, this.SavedOk);
		}

		/// <summary>
		/// The empty cancel and OK callbacks leave the menu as it was.
		/// </summary>
		void OverwriteCancelled (object[] userParams)
		{
		}

		void SavedOk (object[] userParams)
		{
		}

		void MainMenuConfirmed (object[] userParams)
		{
			GameScreenManager.Instance.Select ("MainMenu", null);
		}

		void MainMenuCancelled (object[] userParams)
		{
		}

		public override void Update (float deltaTime, KeyboardState kbState, 
							GamePadState padState, TouchCollection touchState)
		{
			// disallow clicking on buy button
			if (this.CurrentIcon == 6 && !this.IsIconVisible (6)) {
				this.CurrentIcon = 4;
			}

			bool okKeyPressed = padState.Buttons.Start == ButtonState.Pressed;
			bool repeated = false;
			// A Start press acts like the resume icon.
			if (InputHelpers.NoRepeatToggle(okKeyPressed, ref this.startPressed, ref repeated)) {
				this.ClickIcon (0);
			}

			tipTime += deltaTime;
			// After ten seconds the next tip is shown, and NewTip resets tipTime to 0.
			if (tipTime >= tipTimeLimit) {
				NewTip (currentTip + 1);
			}

			// The base update runs last so it sees the corrected CurrentIcon.
			base.Update (deltaTime, kbState, padState, touchState);
		}

		public override void Draw ()
		{
			Renderer.Instance.Clear (Color.Black);
			Renderer.Instance.Wireframe = false;

			// The full-screen rectangle is recomputed each frame from the current device size.
			this.timeRect.X = 0;
			this.timeRect.Y = 0;
			this.timeRect.Width = Renderer.Instance.DeviceWidth;
			this.timeRect.Height = Renderer.Instance.DeviceHeight;
			this.spriteBatch.Begin (
				SpriteSortMode.Deferred
				, BlendState.NonPremultiplied
				, SamplerState.LinearClamp
				, DepthStencilState.None
				, RasterizerState.CullNone);
			this.spriteBatch.Draw (this.menuBackground, this.timeRect, Color.White);
			this.spriteBatch.End ();

			// The base menu content is drawn between the background batch and the text batch, so
			// the elapsed time appears on top.
			DrawInternal ();

			this.spriteBatch.Begin (
				SpriteSortMode.Deferred
				, BlendState.NonPremultiplied
				, SamplerState.LinearClamp
				, DepthStencilState.None
				, RasterizerState.CullNone);

			float scale = 1f;
			Vector2 size = this.font.MeasureString (chrono);
			Vector2 pos = Vector2.Zero;
			// The unscaled text width is multiplied by deviceScale before centering: on an
			// 800-wide device with 200-pixel text, X = 400 - 100 = 300.
			pos.X = Renderer.Instance.DeviceWidth * 0.5f - size.X * scale * deviceScale * 0.5f;
			pos.Y = Renderer.Instance.DeviceHeight * 0.1f;
			spriteBatch.DrawString (
				this.font,
				this.chrono,
				pos,
				this.textColor,
				0,
				Vector2.Zero,
				this.deviceScale * scale,
				SpriteEffects.None,
				0
			);

			this.spriteBatch.End ();
		}

		protected override Rectangle BackgroundRect (bool horizontal)
		{
			// centered rectangle that holds the picture
			Rectangle r = Rectangle.Empty;
			// For an 800x480 device, Y=86 and Height=307. A horizontal picture then gets Width 409
			// and X=196; a vertical one gets Width 230 and X=285.
			r.Y = (int)(Renderer.Instance.DeviceHeight * 0.18f);
			r.Height = (int)(Renderer.Instance.DeviceHeight * 0.64f);
			r.Width = horizontal ? r.Height * 4 / 3 : r.Height * 3 / 4;
			r.X = Renderer.Instance.DeviceWidth / 2 - r.Width / 2;
			return r;
		}

		void DrawTip ()
		{
			// The tip block starts at the top of icon 1 and each line is centered on icon 2's
			// horizontal center.
			Rectangle saveRect = ButtonHelper.IconRect (1);
			Rectangle helpRect = ButtonHelper.IconRect (2);
			float firstY = saveRect.Top;
			float centerX = helpRect.X + helpRect.Width / 2;
			float lineHeight = this.smallFont.MeasureString ("A").Y * deviceScale;

			// Blocks shorter than four lines are pushed down by half the missing lines: three
			// lines shift down half a line height.
			if (tipLines.Length < 4)
				firstY += lineHeight * (4 - tipLines.Length) * 0.5f;

			foreach (string line in tipLines) {
				Vector2 size = this.smallFont.MeasureString (line) * deviceScale;
				Vector2 pos = Vector2.Zero;
				pos.X = centerX - size.X * 0.5f;
				pos.Y = firstY;
				spriteBatch.DrawString (
					this.smallFont,
					line,
					pos,
					this.textColor,
					0,
					Vector2.Zero,
					this.deviceScale,
					SpriteEffects.None,
					0
				);
				firstY += lineHeight;
			}
		}
	}
}
