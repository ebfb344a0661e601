/*
 * An exception that carries a COM error code. The message and inner exception go to the base
 * ExternalException, while the code is kept in a private field that ErrorCode and the protected
 * HResult both read.
 */
using System;
using System.Runtime.InteropServices;

namespace InTheHand.Runtime.InteropServices
{
	/// <summary>
	/// Exception type returned and handled by COM objects under the full .NET Framework
	/// </summary>
	public class COMException : ExternalException
	{
		private int hr;

		/// <summary>
		/// Creates an instance of COMException
		/// </summary>
		public COMException()
		{
			// Constructors without an errorCode use -2147467259, which ToString prints as
			// 0x80004005.
			hr = -2147467259;
		}

		/// <summary>
		/// Constructor of COMException
		/// </summary>
		/// <param name="message">The message of the exception</param>
		public COMException(string message)
			: base(message)
		{
			hr = -2147467259;
		}

		/// <summary>
		/// Constructor of COMException
		/// </summary>
		/// <param name="message">The message of the exception</param>
		/// <param name="errorCode">The error code of the exception</param>
		public COMException(string message, int errorCode)
			: base(message)
		{
			hr = errorCode;
		}

		/// <summary>
		/// Constructs a COM exception with the specified message text and inner exception.
		/// </summary>
		/// <param name="message">The method that defines the exception.</param>
		/// <param name="inner">InnerException</param>
		public COMException(string message, Exception inner)
			: base(message, inner)
		{
			hr = -2147467259;
		}

		/// <summary>
		/// Gets the Exception.HResult on a COM exception.
		/// </summary>
		public int ErrorCode
		{
			get
			{
				return HResult;
			}
		}

		/// <summary>
		/// HResult 
		/// </summary>
		protected int HResult
		{
			get
			{
				return hr;
			}
			set
			{
				hr = value;
			}
		}

		/// <summary>
		/// indicates the string representation of a specific instance of the class.
		/// </summary>
		/// <returns>A string describing this exception instance.</returns>
		public override string ToString()
		{
			// The code is formatted as eight uppercase hex digits, giving for example
			// "InTheHand.Runtime.InteropServices.COMException (0x80004005): Not found" followed by
			// " ---> " and the inner exception's own ToString.
			string exString = this.GetType().ToString() + " (0x" + this.ErrorCode.ToString("X8") + ")";
			// A null or empty message is left out along with its colon.
			if (this.Message != null && this.Message.Length > 0) exString = exString + ": " + this.Message;
			if (this.InnerException != null) exString = exString + " ---> " + this.InnerException.ToString();

			return exString;
		}
	}
}
