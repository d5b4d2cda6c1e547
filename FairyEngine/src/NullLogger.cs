/*
 * An ILogger whose methods do nothing, for places that need a logger but want no output.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FairyEngine
{
    /// <summary>
    /// Logger that discards all output.
    /// </summary>
    public class NullLogger : ILogger
    {
        #region Creation

        public NullLogger()
        { }

        #endregion

        public void LogMessage(LogMessage message)
        { }

        public void LogEmptyLine()
        { }
    }
}
