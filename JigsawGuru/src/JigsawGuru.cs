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
using Microsoft.Xna.Framework.Media;

using FairyEngine;

namespace JigsawGuru
{
	/// <summary>
	/// This is the main type for your game
	/// </summary>
	public class JigsawGuru : Microsoft.Xna.Framework.Game
	{
		GraphicsDeviceManager 		graphics;

		// Perferred device width and heigth
		const int deviceWidth = 1280;
		const int deviceHeight = 720;

		// FairyEngine objects
		GameScreenManager		gameScreenManager;

		// Constructor
		public JigsawGuru()
		{
			// Since we import FairyEngine.dll, we need to set these two variables.
			ApplicationHelpers.ApplicationShortName = "JigsawGuru";
			ApplicationHelpers.ApplicationLongName = "Jigsaw Guru";

			// XNA needs the GraphicsDeviceManager to be created in the constructor, before
			// Initialize runs.
			graphics = new GraphicsDeviceManager( this );
			Content.RootDirectory = "Content";
			graphics.PreferredBackBufferWidth = deviceWidth;
			graphics.PreferredBackBufferHeight = deviceHeight;
			graphics.SynchronizeWithVerticalRetrace = true;

			// All devices are full screen.
			graphics.IsFullScreen = true;
			IsMouseVisible = true;

			// Guide.IsVisible in Update needs gamer services, which this component provides.
			Components.Add( new GamerServicesComponent( this ) );

			// FairyEngine part uses the value of PlayerIndex, so we need to initialize it here.
			GuideHelpers.CheckTrialMode();

			// With a variable time step, Update runs once per drawn frame at the vsync rate, so
			// deltaTime changes from frame to frame.
			this.IsFixedTimeStep = false;
			graphics.SynchronizeWithVerticalRetrace = true;

			// Used to make sure no exceptions.
		    MediaPlayer.Queue.ToString ();
		}

		/// Event handler for when the Game is activated.
		void Game_Activated(object sender, EventArgs e)
		{
			PhotoChooser.Instance.Initialize();
			GuideHelpers.CheckTrialMode();
		}

		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load any non-graphic
		/// related content.  Calling base.Initialize will enumerate through any components
		/// and initialize them as well.
		/// </summary>
		protected override void Initialize()
		{
			// The renderer and sound player are set up before any screen is added or initialized.
			Renderer.Instance.Initialize(graphics.GraphicsDevice);
			SoundPlayer.Instance.Initialize();

			// These are songs that need to be played after intro music is done.
			SoundPlayer.Instance.SetSongNames(new string[] {
			    "music/track5-final",
			    "music/track4-final",
			    "music/track2-final"});

			// Initialize the game screens.
			gameScreenManager = GameScreenManager.Instance;
			// Screens are found by their Name strings, so "StartMenu" and "MainMenu" passed to
			// Select must match these screens' Name properties.
			gameScreenManager.Add(new StartMenu());
			gameScreenManager.Add(new MainMenu());
			gameScreenManager.Add(new PhotoMenu());
			gameScreenManager.Add(new PieceMenu());
			gameScreenManager.Add(new PuzzleScreen());
			gameScreenManager.Add(new InGameMenu());
			gameScreenManager.Add(new LoadMenu());
			gameScreenManager.Add(new HelpMenu());
			gameScreenManager.Add(new TimeScreen());
			gameScreenManager.Add(new CreditsScreen());
			gameScreenManager.Add(new SettingsScreen());
			gameScreenManager.Add(new ControlsScreen());
			// The dialog is assigned before gameScreenManager.Initialize.
			gameScreenManager.ConfirmationDlg = new ConfirmationDialog();

			// This initializes all the game screens.
			gameScreenManager.Initialize();
		
			// Game.Initialize calls LoadContent, so gameScreenManager must already exist here.
			base.Initialize();
		}

		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		protected override void LoadContent()
		{
			Renderer.Instance.LoadDefaultEffects(this.Content);
			gameScreenManager.LoadContent(this.Content);

			// StartMenu will complete the initialization.
			gameScreenManager.Select("StartMenu", new object[] {this});
		}

		/// <summary>
		/// UnloadContent will be called once per game and is the place to unload
		/// all content.
		/// </summary>
		protected override void UnloadContent()
		{
		}

		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Update(GameTime gameTime)
		{
			// Any exception from this check is ignored, and the frame goes on as if the game were
			// active.
			try 
			{
			    // While the guide is showing or the window is inactive, screens get no input or
			    // time. base.Update still runs so components keep updating.
			    if (Guide.IsVisible || !IsActive)
				{
					base.Update (gameTime);
					return;
				}	
			}
			catch {}

			// We need our own player.
			GuideHelpers.CheckTrialMode();

			// In PC or Android, this part uses KeyboardState.
			KeyboardState		kbState;

			kbState = Keyboard.GetState();

			GamePadState	padState;
			padState = GamePad.GetState(GuideHelpers.Player);

			TouchCollection touchState;
			touchState = TouchPanel.GetState();

			// You will need to convert a TimeSpan into a float.
			float deltaTime = (float)(gameTime.ElapsedGameTime).TotalSeconds;

			gameScreenManager.Update(deltaTime, kbState, padState, touchState);

			// There is a 'back' key in mobile devices, so we need to check it here too.
			if (kbState.IsKeyDown(Keys.Escape) || GameScreenManager.Instance.ExitRequested)
			{
				Exit();
			}

			base.Update(gameTime);
		}

		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Draw(GameTime gameTime)
		{
			gameScreenManager.Draw();
			base.Draw(gameTime);
		}

		protected override void OnExiting(object sender, EventArgs args) 
		{
			base.OnExiting(sender, args);
		}

	}
}
