using System;
using System.Diagnostics;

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
            // The desktop hands a mailto: link to the user's mail program.
            string link = "mailto:" + to + "?subject=" + Uri.EscapeDataString(subject);
            Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
        }
    }
}
