using System;

namespace Brinora.Telvonex.Component.Files
{
	/// <summary>
	/// Summary description for FilesException.
	/// </summary>
	public class FilesException : Exception
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public FilesException() : base()
		{
		}
		/// <summary>
		/// Constructor with message
		/// </summary>
		/// <param name="msg">error message</param>
		public FilesException(string msg) : base(msg)
		{
		}
		/// <summary>
		/// Constructor with message and inner exception
		/// </summary>
		public FilesException(string msg, Exception innerException) : base(msg, innerException)
		{
		}
	}
}
