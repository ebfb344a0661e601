/*
 * Result codes for native operations, where zero is OK.
 */
namespace Brinora.Telvonex.Native
{
	public enum OperationResult
	{
		OK = 0,
		Timeout = 1,
		Disconnected = 2,
		BufferFail = 3,
		OutOfMemory	= 4,
		InvalidHandle = 5,
	};
}
