/*
 * Text entry modes: spelling, T9, numbers only or text.
 */
namespace Brinora.Telvonex.Native
{
	public enum InputMode
	{
		SPELL = 0,
		T9 = 1,
		NUMBERS = 2,
		TEXT = 3
	}
}
