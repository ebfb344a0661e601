/*
 * Synchronous or asynchronous connection request mode.
 */
namespace Brinora.Telvonex.Native.Net
{
	public enum ConnectionMode
	{
		Synchronous = 0,
		Asynchronous = 1
	}
}
