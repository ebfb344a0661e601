/*
 * Reset mode for an event: automatic or manual.
 */
namespace Brinora.Telvonex.Native
{
	public enum EventResetMode
	{
		AutoReset = 0,
		ManualReset = 1
	}
}
