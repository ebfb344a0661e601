/*
 * Connection priorities, one bit each, decreasing from Voice to Cached, so a larger value ranks
 * higher.
 */
namespace Brinora.Telvonex.Native.Net
{
	public enum ConnectionPriority
	{
		Voice           = 0x00020000,
		UserInteractive = 0x00008000,
		UserBackground  = 0x00002000,
		UserIdle        = 0x00000800,
		HighPriorityBackground   = 0x00000200,
		IdleBackground  = 0x00000080,
		ExternalInteractive = 0x00000020,
		LowBackground                 = 0x00000008,
		Cached       = 0x00000002
	}
}
