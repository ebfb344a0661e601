/*
 * Exception type that adds no state of its own; both constructors pass their arguments to
 * System.Exception.
 */
using System;

namespace Brinora.Telvonex.Component.MoTalk
{
	/// <summary>
	/// Shows an error occured while using the MoTalk API.
	/// </summary>
	public class MoTalkException : Exception
	{
		public MoTalkException( String msg) : base(msg)
		{
		}

		/// <summary>
		/// The causing error stays readable through InnerException.
		/// </summary>
		public MoTalkException( String msg, Exception innerException) : base(msg, innerException)
		{
		}
	}
}
