using System.Text;

namespace FairyEngine
{
    /// <summary>
    /// Extensions for the <see cref="StringBuilder" /> class.
    /// </summary>
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// The buffer for number addition.
        /// </summary>
        private static char[] numberBuffer = new char[16];

        /// <summary>
        /// Appends the specified number.
        /// </summary>
        /// <param name="stringBuilder">The string builder.</param>
        /// <param name="number">The integer number to append.</param>
        /// <returns>The extended <see cref="StringBuilder" />.</returns>
        public static StringBuilder AppendNumber(this StringBuilder stringBuilder, int number)
        {
            return AppendNumber(stringBuilder, number, 0);
        }

        /// <summary>
        /// Appends the specified number.
        /// </summary>
        /// <param name="stringBuilder">The string builder.</param>
        /// <param name="number">The integer number to append.</param>
        /// <param name="minDigits">The minimum number of digits.</param>
        /// <returns>The extended <see cref="StringBuilder" />.</returns>
        public static StringBuilder AppendNumber(this StringBuilder stringBuilder, int number, int minDigits)
        {
            if (number < 0)
            {
                stringBuilder.Append('-');
                // int.MinValue stays negative when negated; read as unsigned it is 2147483648.
                number = -number;
            }
            uint value = (uint)number;

            // calculate digits
            int digits = 0;
            do
            {
                // Digits come out least significant first, e.g. 407 yields '7','0','4'.
                int digit = (int)(value % 10);
                numberBuffer[digits] = (char)('0' + digit);
                value /= 10;
                digits++;
            }
            while (value > 0 || digits < minDigits);

            // build actual digits in reverse order
            digits--;
            for (; digits >= 0; digits--)
            {
                stringBuilder.Append(numberBuffer[digits]);
            }

            return stringBuilder;
        }
    }
}
