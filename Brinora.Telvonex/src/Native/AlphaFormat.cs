/*
 * Alpha format flag for a BlendFunction's AlphaFormat byte.
 */
namespace Brinora.Telvonex.Native
{
	public enum AlphaFormat : byte
	{
		AC_SRC_ALPHA    = 0x1
	}
}
