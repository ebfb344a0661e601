/*
 * Implements ILog by appending one line per message to a shared text file: time, level, the
 * logging class and the message, then the exception's type, message and stack trace if one is
 * given. All levels are enabled. Writes from all threads and loggers take turns on one lock, and
 * a failed write is dropped so that logging never breaks the caller.
 */
using System;
using System.IO;

namespace Brinora.Telvonex.Logging
{
	public class FileLogger : ILog
	{
		private static readonly object gLock = new object();
		private static FileInfo gFile;

		private readonly string fClassName;

		public static FileInfo File
		{
			get { return gFile; }
			set { gFile = value; }
		}

		public FileLogger(Type classType)
		{
			fClassName = (classType == null) ? "" : classType.Name;
		}

		public bool IsDebugEnabled { get { return true; } }
		public bool IsInfoEnabled { get { return true; } }
		public bool IsWarnEnabled { get { return true; } }
		public bool IsErrorEnabled { get { return true; } }
		public bool IsFatalEnabled { get { return true; } }

		public void Debug(object msg) { Write(Level.Debug, msg, null); }
		public void Debug(object msg, Exception ex) { Write(Level.Debug, msg, ex); }
		public void Info(object msg) { Write(Level.Info, msg, null); }
		public void Info(object msg, Exception ex) { Write(Level.Info, msg, ex); }
		public void Warn(object msg) { Write(Level.Warn, msg, null); }
		public void Warn(object msg, Exception ex) { Write(Level.Warn, msg, ex); }
		public void Error(object msg) { Write(Level.Error, msg, null); }
		public void Error(object msg, Exception ex) { Write(Level.Error, msg, ex); }
		public void Fatal(object msg) { Write(Level.Fatal, msg, null); }
		public void Fatal(object msg, Exception ex) { Write(Level.Fatal, msg, ex); }

		private void Write(Level level, object msg, Exception ex)
		{
			FileInfo file = gFile;
			if (file == null) return;
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level.ToString().ToUpper()
				+ " " + fClassName + " - " + msg;
			if (ex != null) line += Environment.NewLine + ex;
			lock (gLock)
			{
				try
				{
					using (StreamWriter w = new StreamWriter(file.FullName, true))
					{
						w.WriteLine(line);
					}
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}
	}
}
