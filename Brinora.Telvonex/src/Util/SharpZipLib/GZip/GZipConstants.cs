namespace Brinora.Telvonex.Util.SharpZipLib.GZip
{
	/// <summary>
	/// This class contains constants used for gzip.
	/// </summary>
	public class GZipConstants
	{
		/// <summary>
		/// Magic number found at start of GZIP header
		/// </summary>
		public readonly static int GZIP_MAGIC = 0x1f8b;

		/* The flag byte is divided into individual bits as follows:
		bit 0   FTEXT
		bit 1   FHCRC
		bit 2   FEXTRA
		bit 3   FNAME
		bit 4   FCOMMENT
		bit 5   reserved
		bit 6   reserved
		bit 7   reserved
		*/

		/// <summary>
		/// Flag bit mask for text (ascii) files
		/// </summary>
		public const int FTEXT = 0x1;

		/// <summary>
		/// Flag bit mask for header CRC
		/// </summary>
		public const int FHCRC = 0x2;

		/// <summary>
		/// Flag bit mask for extra header fields
		/// </summary>
		public const int FEXTRA = 0x4;

		/// <summary>
		/// Flag bit mask for file name
		/// </summary>
		public const int FNAME = 0x8;

		/// <summary>
		/// Flag bit mask for file comment
		/// </summary>
		public const int FCOMMENT = 0x10;

		private GZipConstants()
		{
		}
	}
}
