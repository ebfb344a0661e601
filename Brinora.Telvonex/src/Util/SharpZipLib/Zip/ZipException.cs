namespace Brinora.Telvonex.Util.SharpZipLib.Zip
{
	/// <summary>
	/// An exception for zip files.
	/// </summary>
	public class ZipException : SharpZipBaseException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ZipException"/> class.
		/// </summary>
		public ZipException()
		{
		}
		
		/// <summary>
		/// Initialize a new instance of <see cref="ZipException"/>.
		/// </summary>
		/// <param name="msg">The message indicating the reason for this exception.</param>
		public ZipException(string msg) : base(msg)
		{
		}
	}
}
