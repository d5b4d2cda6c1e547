/*
 * Sends a debug message to the trace listeners; calls to DebugMessage are removed from builds
 * without DEBUG defined.
 */
using System.Diagnostics;
using Microsoft.Xna.Framework.Content;

namespace FairyEngine
{
    public class DebugHelpers
    {
        [Conditional("DEBUG")]
        public static void DebugMessage(string message)
        {
            Trace.WriteLine(message);
        }
    }
}
