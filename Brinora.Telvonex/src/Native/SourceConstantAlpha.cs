/*
 * Constant alpha bounds: zero is transparent and 255 is opaque.
 */
namespace Brinora.Telvonex.Native
{
	public enum SourceConstantAlpha : byte
	{
		Transparent = 0,
		Opaque      = 255
	}
}
