/*
 * Draws a labelled horizontal slider and turns a touch position into a value from 0 to 1. The
 * strip's x position and size come from the device width, and only its vertical centre comes from
 * the given position. Contains tests a point against the handle, and Move sets Value from a
 * point's x coordinate.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FairyEngine;

namespace PuzzleMaster
{
    public class Slider
    {
        private string text;
        private Vector2 screenPosition;
        private Texture2D sliderStrip;
        private Texture2D sliderHandle;
        private float value;

        public float Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public Slider(string text, Vector2 position, Texture2D sliderStrip, Texture2D sliderHandle, float value)
        {
            this.text = text;

            this.screenPosition = position;
            this.sliderStrip = sliderStrip;
            this.sliderHandle = sliderHandle;

            this.value = value;
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont font, Color color, float scale)
        {
            float height = font.MeasureString("A").Y * scale;
            // The label is moved up by half a line height so it is centred on screenPosition.Y,
            // level with the strip.
            spriteBatch.DrawString(font, text, screenPosition - height * 0.5f * Vector2.UnitY, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.Draw(sliderStrip, SliderStripRect(), Color.White);
            spriteBatch.Draw(sliderHandle, SliderHandleRect(), Color.White);
        }

        private Rectangle SliderStripRect()
        {
            Rectangle rect = Rectangle.Empty;
            rect.X = (int)(Renderer.Instance.DeviceWidth * 0.45f);
            rect.Width = (int)(Renderer.Instance.DeviceWidth * 0.45f); // 144 on a 320x480 phone
            rect.Height = (int)(Renderer.Instance.DeviceWidth * 0.01f); // 3 on a 320x480 phone
            rect.Y = (int)(screenPosition.Y - rect.Height * 0.5f);
            return rect;
        }

        private Rectangle SliderHandleRect()
        {
            Rectangle rect = SliderStripRect();
            // On a 320-pixel-wide device with value 0.5, the strip has X 144 and width 144, so the
            // handle centre is at 216 and a 32-pixel handle starts at 200.
            rect.X += (int)(rect.Width * value);
            rect.Width = rect.Height = (int)(Renderer.Instance.DeviceWidth * 0.1f); // 32 on a 320x480 phone
            rect.X -= (int)(rect.Width * 0.5f);
            rect.Y -= (int)(rect.Height * 0.5f);
            return rect;
        }

        public bool Contains(Vector2 point)
        {
            return SliderHandleRect().Contains((int)point.X, (int)point.Y);
        }

        public float Move(Vector2 point)
        {
            Rectangle rect = SliderStripRect();
            // This reverses the handle placement: a touch at X 216 on that strip gives 0.5, and
            // touches past either end clamp to 0 or 1.
            value = MathHelper.Clamp((point.X - rect.X) / rect.Width, 0f, 1f);

            return value;
        }
    }
}
