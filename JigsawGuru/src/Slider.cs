/*
 * A horizontal slider with a text label that holds a fraction from 0 to 1. The strip's position
 * and size are derived from the device width and the slider's vertical screen position. The
 * handle's rectangle is derived from the strip plus the current value. Draw, Contains, Move and
 * ScreenPosition all recompute these rectangles on demand, so resolution changes are picked up
 * without stored layout.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace JigsawGuru {
    public class Slider {
        string text;
        Vector2 screenPosition;

        Texture2D sliderStrip;
        Texture2D sliderHandle;

        /// <summary>
        /// Only Move clamps to 0..1; the constructor and the Value setter store whatever they are
        /// given.
        /// </summary>
        float value;  // 0..1

        public float Value {
            get { return value; }
            set { this.value = value; }
        }

        public Slider(string text, Vector2 position, Texture2D sliderStrip, Texture2D sliderHandle, float value) {
            this.text = text;
            this.screenPosition = position;
            this.sliderStrip = sliderStrip;
            this.sliderHandle = sliderHandle;
            this.value = value;
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont font, Color color, float scale) {
            // The label is shifted up by half the height of one line, so its vertical centre sits
            // on screenPosition.Y.
            float height = (font.MeasureString("A")).Y * scale;
            Vector2 position = screenPosition - height * 0.5f * Vector2.UnitY;
            spriteBatch.DrawString(font, text, position, color, 0, Vector2.Zero, 
                scale, SpriteEffects.None, 0);

            spriteBatch.Draw(sliderStrip, SliderStripRect(), Color.White);
            spriteBatch.Draw(sliderHandle, SliderHandleRect(), Color.White);
        }

        /// <summary>
        /// The strip ignores screenPosition.X: it starts at half the device width and spans 35% of
        /// it. Example: width 800 gives X 400, width 280 and height 8, centred on screenPosition.Y.
        /// </summary>
        private Rectangle SliderStripRect() {
            Rectangle rect = Rectangle.Empty;
            rect.X = (int)(FairyEngine.Renderer.Instance.DeviceWidth * 0.5f);
            rect.Width = (int)(FairyEngine.Renderer.Instance.DeviceWidth * 0.35f);
            rect.Height = (int)(FairyEngine.Renderer.Instance.DeviceWidth * 0.01f);
            rect.Y = (int)(screenPosition.Y - rect.Height * 0.5f);

            return rect;
        }

        /// <summary>
        /// A square a tenth of the device width, centred on the point along the strip given by
        /// value. Example with width 800 and value 0.5: centre X is 400 + 140 = 540, so the
        /// 80-pixel square starts at X 500, and it is centred vertically on the strip.
        /// </summary>
        private Rectangle SliderHandleRect() {
            Rectangle rect = SliderStripRect() ;
            rect.X += (int)(rect.Width * value);
            rect.Width = rect.Height = (int)(FairyEngine.Renderer.Instance.DeviceWidth * 0.1f);
            rect.X -= (int)(rect.Width * 0.5f);
            rect.Y -= (int)(rect.Height * 0.5f);
            return rect;
        }

        public bool Contains(Vector2 point) {
            return SliderHandleRect().Contains((int)point.X, (int)point.Y);
        }

        /// <summary>
        /// Maps a touch X to a fraction along the strip. Example with width 800: X 470 gives (470 −
        /// 400) / 280 = 0.25. Points left of or beyond the strip clamp to 0 or 1.
        /// </summary>
        public float Move(Vector2 point) {
            Rectangle rect = SliderStripRect();
            float percent = (point.X - rect.X) / rect.Width;
            value = MathHelper.Clamp(percent, 0, 1);
            return value;
        }

        /// <summary>
        /// Returns the handle's centre point on the strip, the inverse of Move.
        /// </summary>
        public Vector2 ScreenPosition() {
            Rectangle rect = SliderStripRect();
            Vector2 position = Vector2.Zero;
            position.X = rect.X + value * rect.Width;
            position.Y = rect.Y + 0.5f*rect.Height;
            return position;
        }
    }
}
