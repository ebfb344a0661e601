using System;

namespace Brinora.Telvonex.Util.SharpZipLib
{
	/// <summary>
	/// Base of the exceptions thrown by the zip and gzip parts.
	/// </summary>
	public class SharpZipBaseException : ApplicationException
	{
		public SharpZipBaseException()
		{
		}

		public SharpZipBaseException(string message) : base(message)
		{
		}

		public SharpZipBaseException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
