using System;
using System.Globalization;
using System.Xml;

namespace FairyEngine
{
    /// <summary>
    /// One message handed to the loggers: its level, the time it was made and its text.
    /// </summary>
    public class LogMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogMessage" /> class, stamped with the
        /// current time.
        /// </summary>
        /// <param name="level">The level of the message.</param>
        /// <param name="message">The message text.</param>
        public LogMessage(LogLevel level, string message)
        {
            Level = level;
            Message = message;
            Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the level of the message.
        /// </summary>
        public LogLevel Level { get; private set; }

        /// <summary>
        /// Gets the message text.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Gets the time the message was made.
        /// </summary>
        public string Time { get; private set; }

        /// <summary>
        /// Gets the message as one plain line of text.
        /// </summary>
        public string TextString
        {
            get { return Time + " [" + Level + "] " + Message; }
        }

        /// <summary>
        /// Writes the message text inside the element the XML logger has opened.
        /// </summary>
        /// <param name="writer">The output writer.</param>
        public void WriteXmlString(XmlWriter writer)
        {
            writer.WriteString(Message);
        }
    }
}
