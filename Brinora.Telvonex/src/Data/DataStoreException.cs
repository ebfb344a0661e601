/*
 * Defines an exception for data store failures whose constructors forward the message and cause to
 * Exception.
 */
using System;

namespace Brinora.Telvonex.Data
{
	public class DataStoreException : Exception
	{
		/// <summary>
		/// Calls the parameterless Exception constructor implicitly, so the message is the default
		/// one.
		/// </summary>
		public DataStoreException()
		{
		}

		public DataStoreException(string msg) : base (msg)
		{
		}

		public DataStoreException(string msg, Exception innerException) : base (msg, innerException)
		{
		}
	}
}
