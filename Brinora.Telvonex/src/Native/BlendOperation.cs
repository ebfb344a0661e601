/*
 * Blend operation codes; only source-over, value zero, is defined.
 */
namespace Brinora.Telvonex.Native
{
	public enum BlendOperation : byte
	{
		AC_SRC_OVER = 0,
	}
}
