namespace FairyEngine
{
    /// <summary>
    /// Helper methods for email composing.
    /// </summary>
    public static class EmailHelpers
    {
        /// <summary>
        /// Composes a new message within a suiting external program.
        /// </summary>
        /// <param name="to">The recipient,.</param>
        /// <param name="subject">The subject.</param>
        public static void ComposeEmail(string to, string subject)
        {
        }
    }
}
