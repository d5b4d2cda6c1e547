using System;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FairyEngine
{
    /// <summary>
    /// Extension methods for basic types.
    /// </summary>
    public static class FairyExtensions
    {
        /// <summary>
        /// Snaps the vector.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="step">The step.</param>
        /// <returns>The snapped vector.</returns>
        public static Vector3 Snap(this Vector3 vector, float step)
        {
            float x = (float)(Math.Round(vector.X / step) * step);
            float y = (float)(Math.Round(vector.Y / step) * step);
            float z = (float)(Math.Round(vector.Z / step) * step);
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Snaps a single value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="step">The step.</param>
        /// <returns>The snapped value.</returns>
        public static float Snap(this float value, float step)
        {
            // Example: 0.37 snapped to a step of 0.25 gives 0.25. Rounding uses banker's rounding,
            // so 0.5 steps go to the even multiple.
            return (float)Math.Round(value / step) * step;
        }

        /// <summary>
        /// Writes the vector to an XML string.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <returns>XML string.</returns>
        public static string ToXmlString(this Vector3 vector)
        {
            return string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0} {1} {2}", vector.X, vector.Y, vector.Z);
        }

        /// <summary>
        /// Reads the vector from an XML string.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="xmlString">XML string containing 3 floats separated by blanks.</param>
        /// <returns>The vector.</returns>
        public static Vector3 FromXmlString(this Vector3 vector, string xmlString)
        {
            // Expects single spaces exactly, the form written by ToXmlString; the extended value
            // itself is ignored.
            string[] elements = xmlString.Split(' ');
            float x = float.Parse(elements[0], CultureInfo.InvariantCulture.NumberFormat);
            float y = float.Parse(elements[1], CultureInfo.InvariantCulture.NumberFormat);
            float z = float.Parse(elements[2], CultureInfo.InvariantCulture.NumberFormat);
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Writes the quaternion to an XML string.
        /// </summary>
        /// <param name="quaternion">The quaternion.</param>
        /// <returns>XML string.</returns>
        public static string ToXmlString(this Quaternion quaternion)
        {
            return string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0} {1} {2} {3}", quaternion.X, quaternion.Y, quaternion.Z, quaternion.W);
        }

        /// <summary>
        /// Reads the quaternion from an XML string.
        /// </summary>
        /// <param name="quaternion">The quaternion.</param>
        /// <param name="xmlString">XML string containing 4 floats separated by blanks.</param>
        /// <returns>The quaternion.</returns>
        public static Quaternion FromXmlString(this Quaternion quaternion, string xmlString)
        {
            string[] elements = xmlString.Split(' ');
            float x = float.Parse(elements[0], CultureInfo.InvariantCulture.NumberFormat);
            float y = float.Parse(elements[1], CultureInfo.InvariantCulture.NumberFormat);
            float z = float.Parse(elements[2], CultureInfo.InvariantCulture.NumberFormat);
            float w = float.Parse(elements[3], CultureInfo.InvariantCulture.NumberFormat);
            return new Quaternion(x, y, z, w);
        }

        /// <summary>
        /// Writes the float to an XML string.
        /// </summary>
        /// <param name="value">The float.</param>
        /// <returns>XML string.</returns>
        public static string ToXmlString(this float value)
        {
            // Invariant culture keeps a '.' decimal point, so files read back the same on every
            // locale.
            return value.ToString(CultureInfo.InvariantCulture.NumberFormat);
        }

        /// <summary>
        /// Reads the float from an XML string.
        /// </summary>
        /// <param name="value">The float.</param>
        /// <param name="xmlString">XML string containing a float.</param>
        /// <returns>The float.</returns>
        public static float FromXmlString(this float value, string xmlString)
        {
            return float.Parse(xmlString, CultureInfo.InvariantCulture.NumberFormat);
        }

        /// <summary>
        /// The text of the number being drawn, kept so that drawing makes no garbage.
        /// </summary>
        private static readonly System.Text.StringBuilder numberText = new System.Text.StringBuilder(16);

        /// <summary>
        /// Draws an integer number.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        /// <param name="font">The font.</param>
        /// <param name="number">The number.</param>
        /// <param name="position">The position.</param>
        /// <param name="color">The color.</param>
        public static void DrawInt32(this SpriteBatch spriteBatch, SpriteFont font, int number, Vector2 position, Color color)
        {
            numberText.Length = 0;
            spriteBatch.DrawString(font, numberText.AppendNumber(number), position, color);
        }
    }
}
