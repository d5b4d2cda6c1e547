using System.Xml;
using Microsoft.Xna.Framework;

namespace FairyEngine
{
    /// <summary>
    /// Interface to implement for logging inner messages.
    /// </summary>
    public interface ILogInnerMessage
    {
        /// <summary>
        /// Color of the message.
        /// </summary>
        Color Color { get; }

        /// <summary>
        /// Message contents.
        /// </summary>
        string Message { get; }


        /// <summary>
        /// Write the message in XML format.
        /// </summary>
        /// <param name="writer">The output writer.</param>
        void WriteXmlString(XmlWriter writer);
    }
}
