/*
 * Logging contract with five severity levels, each offered as a plain message call and as a call
 * that also takes an exception. Each level has a read-only IsXEnabled property, so callers can
 * test the level before building a costly message and skip the call entirely when that level is
 * off.
 */
using System;

namespace Brinora.Telvonex.Logging
{
	/// <summary>
	/// An implementation must provide all ten log methods and all five level checks; messages are
	/// typed object, so any value can be logged, not only strings.
	/// </summary>
	public interface ILog
	{
        /// <summary>
        /// Log a message with the DEBUG level
        /// </summary>
        /// <param name="message">message</param>
        void Debug(Object message);

        /// <summary>
        /// Log a message with the DEBUG level including 
        /// the stack trace of the Exception passed
        /// </summary>
        /// <param name="message">message</param>
        void Debug(object message, Exception t);

        /// <summary>
        /// Log a message with the INFO level
        /// </summary>
        /// <param name="message">message</param>
        void Info(Object message);

        /// <summary>
        /// Log a message with the INFO level including 
        /// the stack trace of the Exception passed
        /// </summary>
        /// <param name="message">message</param>
        void Info(object message, Exception t);

        /// <summary>
        /// Log a message with the WARN level
        /// </summary>
        /// <param name="message">message</param>
        void Warn(Object message);

        /// <summary>
        /// Log a message with the WARN level including 
        /// the stack trace of the Exception passed
        /// </summary>
        /// <param name="message">message</param>
        void Warn(object message, Exception t);

        /// <summary>
        /// Log a message with the ERROR level
        /// </summary>
        /// <param name="message">message</param>
        void Error(Object message);

        /// <summary>
        /// Log a message with the ERROR level including 
        /// the stack trace of the Exception passed
        /// </summary>
        /// <param name="message">message</param>
        void Error(object message, Exception t);

        /// <summary>
        /// Log a message with the FATAL level
        /// </summary>
        /// <param name="message">message</param>
        void Fatal(Object message);

        /// <summary>
        /// Log a message with the FATAL level including 
        /// the stack trace of the Exception passed
        /// </summary>
        /// <param name="message">message</param>
        void Fatal(object message, Exception t);

        /// <summary>
        /// Check if the debug level is enabled
        /// </summary>
        /// <returns>true if enabled false otherwise</returns>
        bool IsDebugEnabled
        {
            // Typical use: if (log.IsDebugEnabled) log.Debug("size " + n); the string
            // concatenation then runs only when debug output is wanted.
            get;
        }

        /// <summary>
        /// Check if the info level is enabled
        /// </summary>
        /// <returns>true if enabled false otherwise</returns>
        bool IsInfoEnabled
        {
            // Same guard pattern as IsDebugEnabled, applied to Info calls.
            get;
        }

        /// <summary>
        /// Check if the warn level is enabled
        /// </summary>
        /// <returns>true if enabled false otherwise</returns>
        bool IsWarnEnabled
        {
            get;
        }

        /// <summary>
        /// Check if the error level is enabled
        /// </summary>
        bool IsErrorEnabled
        {
            // Getter only, so callers cannot switch a level on or off through this interface.
            get;
        }

        /// <summary>
        /// Check if the fatal level is enabled
        /// </summary>
        /// <returns>true if enabled false otherwise</returns>
        bool IsFatalEnabled
        {
            // Each level is checked on its own; the interface does not say that enabling one level
            // also enables the levels above it.
            get;
        }
	}
}
