using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FairyEngine
{
    /// <summary>
    /// Log levels indicates to the logger what to be logged and what not to.
    /// </summary>
    [Flags]
    public enum LogLevel
    {
        /// <summary>
        /// Indicates information messages are to be logged.
        /// </summary>
        Info = 1,
        /// <summary>
        /// Indicates only warnings are to be logged.
        /// </summary>
        Warning = 2,
        /// <summary>
        /// Indicates only errors are to be logged.
        /// </summary>
        Error = 4,
        /// <summary>
        /// Indicates a stack is to be logged.
        /// </summary>
        Stack = 8,
        /// <summary>
        /// Indicates that logging is to be done regardless of the type of message.
        /// </summary>
        All = 15
    };

    
    /// <summary>
    /// A basic logger interface.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Write a log message.
        /// </summary>
        /// <param name="message">The message.</param>
        void LogMessage(LogMessage message);
        
        /// <summary>
        /// Write an empty line.
        /// </summary>
        void LogEmptyLine();
    }
}
