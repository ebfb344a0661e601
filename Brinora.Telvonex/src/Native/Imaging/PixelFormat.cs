/*
 * Pixel format codes for 16-bit and 24-bit RGB images.
 */
namespace Brinora.Telvonex.Native.Imaging
{
	public enum PixelFormat : int
	{
		Format16bppRgb555 = 0x21005,
		Format16bppRgb565 = 0x21006,
		Format24bppRgb = 0x21808
	}
}
