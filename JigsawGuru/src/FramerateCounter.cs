/*
 * Draws a debug overlay in the top-left corner with three numbers, one per line. These are the
 * frames drawn during the last full second, the microseconds per frame derived from that rate, and
 * the managed heap size reported by the garbage collector. Frames are counted in Draw, so the rate
 * reflects rendered frames rather than updates. LoadContent must run before Draw, because it
 * creates the sprite batch and font.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FairyEngine;

namespace JigsawGuru
{
	public class FramerateCounter : Microsoft.Xna.Framework.DrawableGameComponent
	{
		ContentManager content;
		SpriteBatch spriteBatch;
		SpriteFont spriteFont;

		/// <summary>
		/// Holds the count from the last completed one-second window, so it reads 0 until the first
		/// second has passed.
		/// </summary>
		int frameRate = 0;
		int frameCounter = 0;
		float elapsedTime = 0;

		Vector2 fpsScreenLocation = new Vector2 (0, 0);
		Vector2 memScreenLocation = new Vector2 (0, 32);
		Vector2 msScreenLocation = new Vector2 (0, 16);

		public FramerateCounter (Game game)
			: base (game)
		{
			this.content = new ContentManager(game.Services, "Content");
		}

		protected override void LoadContent ()
		{
			this.spriteBatch = new SpriteBatch (base.GraphicsDevice);
			this.spriteFont = Renderer.Instance.LoadFont (content, "fonts/wascoSansBold10");
		}

		protected override void UnloadContent ()
		{
			this.content.Unload ();
		}

		public override void Draw (GameTime gameTime)
		{
			this.frameCounter++;
			float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
			this.elapsedTime += seconds;
			if (this.elapsedTime >= 1.0f) {
				// Subtracting 1 instead of zeroing carries the overshoot into the next window:
				// 1.02 seconds leaves 0.02.
				this.elapsedTime -= 1.0f;
				this.frameRate = this.frameCounter;
				this.frameCounter = 0;
			}

			// Passing false avoids forcing a collection, so this is the current allocation, which
			// may include garbage not yet collected.
			long mem = System.GC.GetTotalMemory (false);

			this.spriteBatch.Begin ();

			this.spriteBatch.DrawInt32 (this.spriteFont, this.frameRate, this.fpsScreenLocation, Color.White);
			// 1,000,000 divided by fps gives microseconds per frame; 30 fps shows 33333, and no
			// rate yet shows 0.
			this.spriteBatch.DrawInt32 (this.spriteFont, this.frameRate > 0 ? (int)(1000000.0f / this.frameRate) : 0, this.msScreenLocation, Color.White);
			this.spriteBatch.DrawInt32 (this.spriteFont, (int)mem, this.memScreenLocation, Color.White);

			this.spriteBatch.End ();
		}

	}
}
