namespace Brinora.Telvonex.Util.SharpZipLib.GZip
{
	/// <summary>
	/// GZipException represents a Gzip specific exception
	/// </summary>
	public class GZipException : SharpZipBaseException
	{
		/// <summary>
		/// Initialise a new instance of GZipException
		/// </summary>
		public GZipException()
		{
		}

		/// <summary>
		/// Initialise a new instance of GZipException 
		/// </summary>
		/// <param name="message"></param>
		public GZipException(string message) : base(message)
		{
		}
	}
}
