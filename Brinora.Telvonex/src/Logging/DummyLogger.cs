/*
 * Implements ILog with no effect: every level check returns false and every logging call returns
 * at once, so code that checks a level first skips building its message.
 */
using System;

namespace Brinora.Telvonex.Logging
{
	/// <summary>
	/// Used when logging fails <see cref="Brinora.Telvonex.Container.Components.LogComponent.CreateDummyLogger"/>
	/// So, we don't do anything here
	/// </summary>
	public class DummyLogger : ILog
	{
		#region ILog Members
		/// <summary>
		/// The class type is accepted and ignored; the constructor is internal, so instances are
		/// created only within this assembly.
		/// </summary>
		internal DummyLogger( Type fClassType ) { }

		#region boolean getters
		public bool IsDebugEnabled
		{
			get { return false; }
		}

		public bool IsErrorEnabled
		{
			get { return false; }
		}

		public bool IsFatalEnabled
		{
			get { return  false; }
		}

		public bool IsInfoEnabled
		{
			get { return false; }
		}

		public bool IsWarnEnabled
		{
			get { return false;  }
		}
		#endregion

		public void Debug( Object msg ) { }

		public void Debug( Object msg, Exception ex ) { }

		public void Info( Object msg ) { }

		public void Info( Object msg, Exception ex ) { }

		public void Warn( Object msg ) { }

		public void Warn( Object msg, Exception ex ) { }

		public void Error( Object msg ) { }

		public void Error( Object msg, Exception ex ) { }

		public void Fatal( Object msg ) { }

		public void Fatal( Object msg, Exception ex ) { }

		#endregion
	}
}
