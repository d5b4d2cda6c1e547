/*
 * Passes every log call on to a list of loggers behind one process-wide instance. Loggers are
 * called in the order they were added. A logger added twice receives each message twice, and with
 * an empty list the output is dropped.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System;

namespace FairyEngine
{
    /// <summary>
    /// Forwards log output to all registered loggers.
    /// </summary>
    public class MultiLogger : ILogger, IDisposable
    {
        private IList<ILogger> loggers = new List<ILogger>();

        #region Singleton

        /// <summary>This is a singleton class. This member holds the 
        /// unique object per application</summary>
        private static readonly MultiLogger instance = new MultiLogger();

        private MultiLogger()
        { }

        /// <summary>
        /// Gets an instance of this class.
        /// </summary>
        public static MultiLogger Instance
        {
            get { return MultiLogger.instance; }
        }

        #endregion

        /// <summary>
        /// Disposes only the loggers that implement IDisposable and keeps them all in the list;
        /// Clear is what removes them.
        /// </summary>
        public void Dispose()
        {
            IDisposable disposable;
            foreach (ILogger logger in this.loggers)
            {
                disposable = logger as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// An exception thrown by one logger stops the loggers after it from receiving the message.
        /// </summary>
        public void LogMessage(LogMessage message)
        {
            foreach (ILogger logger in this.loggers)
            {
                logger.LogMessage(message);
            }
        }

        public void LogEmptyLine()
        {
            foreach (ILogger logger in this.loggers)
            {
                logger.LogEmptyLine();
            }
        }

        public void Add(ILogger logger)
        {
            this.loggers.Add(logger);
        }

        public void Clear()
        {
            this.loggers.Clear();
        }
    }
}
