/*
 * Represents a telephony failure that carries the native error code. Message renders that code
 * through the LINEERR enumeration.
 */
using System;

namespace Brinora.Telvonex.Native.Tapi
{
	public class TapiException : Exception
	{
		public int NativeError;
		string message;
		
		public TapiException(int err)
		{
			NativeError = err;
		}
		public TapiException(string message, int err)
		{
			NativeError = err;
			this.message = message;
		}
		public override string Message
		{
			get{
				// With the code-only constructor, message is null and is formatted as empty. The
				// result then starts with a space.
				return String.Format("{0} {1}", message, (LINEERR)NativeError);
			}
		}
	}
}
