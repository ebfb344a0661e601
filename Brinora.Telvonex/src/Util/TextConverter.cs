/*
 * Static helpers that convert strings to and from bytes in ASCII, UTF-8 or UTF-16 through shared
 * Encoding instances.
 */
using System.Text;

namespace Brinora.Telvonex.Util
{
	/// <summary>
	/// Converts between a string and a series of bytes encoded in 
	/// a specific encoding.
	/// </summary>
	public class TextConverter
	{
		public static readonly Encoding ASCII = Encoding.ASCII;
		public static readonly Encoding UTF8 = Encoding.UTF8;
		/// <summary>
		/// Encoding.Unicode is little-endian UTF-16, two bytes per char.
		/// </summary>
		public static readonly Encoding UNICODE = Encoding.Unicode;

		public static byte[] ToASCII(string str)
		{
			// Encoding.ASCII replaces characters outside 0 to 127 with '?', so non-ASCII text does
			// not survive the round trip.
			return ASCII.GetBytes(str);
		}

		public static byte[] ToUTF8(string str)
		{
			return UTF8.GetBytes(str);
		}

		public static byte[] ToUnicode(string str)
		{
			return UNICODE.GetBytes(str);
		}

		/// <summary>
		/// Decodes leng bytes starting at index; the range must lie inside the array.
		/// </summary>
		public static string FromASCII(byte[] bytes, int index, int leng)
		{
			return ASCII.GetString(bytes, index, leng);
		}

		public static string FromUTF8(byte[] bytes)
		{
			return UTF8.GetString(bytes, 0, bytes.Length);
		}

		public static string FromUTF8(byte[] bytes, int index, int leng)
		{
			return UTF8.GetString(bytes, index, leng);
		}

		public static string FromUnicode(byte[] bytes)
		{
			return UNICODE.GetString(bytes, 0, bytes.Length);
		}

		public static string FromUnicode(byte[] bytes, int index, int leng)
		{
			return UNICODE.GetString(bytes, index, leng);
		}
	}
}
