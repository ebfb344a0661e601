/*
 * Character tests for Chinese ideographs, ASCII and English letters.
 */
namespace Brinora.Telvonex.Util
{
	public class TextUtils
	{
		public static bool IsChinese(char c)
		{
			// Tests only the basic CJK unified ideograph block, 0x4E00 to 0x9FA5.
			return (0x4e00 <= c && c <= 0x9fa5);
		}

		public static bool IsASCII(char c)
		{
			// The range stops at 0x7E, so DEL (0x7F) counts as non-ASCII.
			return (0x0 <= c && c <= 0x7E);
		}

		public static bool IsEngLetter(char c)
		{
			return (('a' <= c && c <= 'z') || ('A' <= c && c <= 'Z'));
		}

		public static bool ContainsChinese(string str)
		{
			for (int i = 0; i < str.Length; i++)
			{
				if (IsChinese(str[i])) return true;
			}

			return false;
		}
	}
}
