/*
 * Draws the frame rate, the per-frame time and the managed memory size in the top-left corner, as
 * a game component with its own content manager and sprite batch. Frames are counted in Draw, so
 * the rate counts frames drawn rather than updates, and the shown rate changes once per second.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FairyEngine;

namespace PuzzleMaster
{
    /// <summary>
    /// A render component for displaying the current framerate & memory footprint
    /// </summary>
    public class FramerateCounter : DrawableGameComponent
    {
        private ContentManager content;
        private SpriteBatch spriteBatch;
        private SpriteFont spriteFont;

        int frameRate;
        int frameCounter;
        float elapsedTime;
        public FramerateCounter(Game game)
            : base(game)
        {
            // A separate content manager lets UnloadContent release the font without touching the
            // game's shared content.
            content = new ContentManager(game.Services);
            content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            this.spriteBatch = new SpriteBatch(GraphicsDevice);
            this.spriteFont = Renderer.Instance.LoadFont(content, "fonts/wascoSansBold10");
        }

        protected override void UnloadContent()
        {
            content.Unload();
        }

        /// <summary>
        /// Rows are 16 pixels apart: the rate on top, the per-frame time second and memory third.
        /// </summary>
        Vector2 fpsScreenLocation = new Vector2(0, 0);
        Vector2 memScreenLocation = new Vector2(0, 32);
        Vector2 msScreenLocation = new Vector2(0, 16);

        public override void Draw(GameTime gameTime)
        {
            frameCounter++;
            elapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Subtracting one second instead of resetting to zero keeps the remainder, so a
            // 1.02-second total carries 0.02 into the next count.
            if (elapsedTime >= 1)
            {
                elapsedTime -= 1;
                frameRate = frameCounter;
                frameCounter = 0;
            }

            // Passing false reads the current estimate without forcing a collection first.
            long mem = GC.GetTotalMemory(false);

            spriteBatch.Begin();
            spriteBatch.DrawInt32(spriteFont, frameRate, fpsScreenLocation, Color.White);
            // While frameRate is still 0 this shows 0. Note that 1000000/fps is microseconds per
            // frame, not milliseconds.
            spriteBatch.DrawInt32(spriteFont, frameRate > 0 ? (int)(1000000.0f / frameRate) : 0, msScreenLocation, Color.White);
            spriteBatch.DrawInt32(spriteFont, (int)mem, memScreenLocation, Color.White);
            spriteBatch.End();
        }
    }
}
