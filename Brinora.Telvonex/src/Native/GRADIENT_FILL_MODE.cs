/*
 * Gradient fill direction: horizontal or vertical rectangles.
 */
namespace Brinora.Telvonex.Native
{
	public enum GRADIENT_FILL_MODE
	{
		GRADIENT_FILL_RECT_H      = 0x00000000,
		GRADIENT_FILL_RECT_V	  = 0x00000001,
	}
}
