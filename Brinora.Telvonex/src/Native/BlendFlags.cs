/*
 * Blend flags value; only zero is defined for the blend byte.
 */
namespace Brinora.Telvonex.Native
{
	public enum BlendFlags : byte
	{
		Zero = 0,
	}
}
