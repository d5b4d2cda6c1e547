using System;
using System.IO;
using System.Xml;

namespace FairyEngine
{
    /// <summary>
    /// Implements a Logger-to-XML.
    /// </summary>
    /// <seealso cref="FairyEngine.ILogger" />
    /// <seealso cref="System.IDisposable" />
    public class XmlLogger : ILogger, IDisposable
    {
        private XmlWriter writer;

        /// <summary>
        /// The disposed flag.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlLogger" /> class.
        /// </summary>
        /// <param name="filename">The filename of the log file.</param>
        public XmlLogger(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException("'filename' can not be null or empty");
            }

            StreamWriter streamWriter = new StreamWriter(filename);
            // Keeps the stream from being finalized on its own, so the finalizer below can still
            // write the closing tags.
            GC.SuppressFinalize(streamWriter.BaseStream);

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            // Closing the XML writer also closes the file.
            settings.CloseOutput = true;
            settings.Indent = true;
            writer = XmlWriter.Create(streamWriter, settings);
            writer.WriteStartDocument();
            writer.WriteStartElement("FairyEngine");
            // Flushed right away so the opening tag reaches the file even if nothing else is
            // logged.
            writer.Flush();
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="XmlLogger" /> class.
        /// </summary>
        ~XmlLogger()
        {
            // Passes true, so the closing tags are written from the finalizer too.
            Dispose(true);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing && writer != null)
                {
                    // Ends the root element so the log file is complete XML.
                    CloseXml();
                }

                writer = null;
                disposed = true;
            }
        }

        /// <summary>
        /// Closes the XML structure.
        /// </summary>
        private void CloseXml()
        {
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public void LogMessage(LogMessage message)
        {
            // The level name becomes the element name, so it must be a valid XML name.
            writer.WriteStartElement(message.Level.ToString());
            writer.WriteAttributeString("time", message.Time);
            message.WriteXmlString(writer);
            writer.WriteEndElement();
            // Flushed per message so that everything logged so far is on disk if the process ends.
            writer.Flush();
        }

        /// <summary>
        /// Logs an empty line.
        /// </summary>
        public void LogEmptyLine()
        {
        }
    }
}
