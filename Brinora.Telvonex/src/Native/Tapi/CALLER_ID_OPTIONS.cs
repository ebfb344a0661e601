/*
 * Caller ID choice: default, block or present.
 */
namespace Brinora.Telvonex.Native.Tapi
{
	// CallerID Options
	public enum CALLER_ID_OPTIONS : int {
		DEFAULT         = 0,
		BLOCK           = 0x1,
		PRESENT         = 0x2
	}
}
