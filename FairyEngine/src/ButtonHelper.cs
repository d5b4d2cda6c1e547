using System;
using Microsoft.Xna.Framework;

namespace FairyEngine
{
    /// <summary>
    /// The row of eight icon slots along the bottom of the screen that the menus share: slot 0 at
    /// the left (back, main menu, yes), slot 7 at the right (forward, play, no).
    /// </summary>
    public static class ButtonHelper
    {
        /// <summary>
        /// The icons that stand in a fixed slot.
        /// </summary>
        public enum iconNames
        {
            checkmark = 0,
            longarrow = 7
        }

        /// <summary>
        /// The number of icon slots.
        /// </summary>
        private const int slotCount = 8;

        /// <summary>
        /// Gets the colour of the selected button.
        /// </summary>
        public static Color ActiveButtonColor
        {
            get { return new Color(255, 200, 60); }
        }

        /// <summary>
        /// Gets the screen rectangle of an icon slot: a square in its eighth of the screen width,
        /// at most 18% of the screen height, resting on the bottom edge.
        /// </summary>
        /// <param name="index">The slot, 0 to 7.</param>
        public static Rectangle IconRect(int index)
        {
            int slotWidth = Renderer.Instance.DeviceWidth / slotCount;
            int size = Math.Min(slotWidth, (int)(Renderer.Instance.DeviceHeight * 0.18f));
            return new Rectangle(index * slotWidth + (slotWidth - size) / 2,
                Renderer.Instance.DeviceHeight - size, size, size);
        }
    }
}
