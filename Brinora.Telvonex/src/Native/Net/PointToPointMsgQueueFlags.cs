/*
 * Message queue flags; AlertMsg and NoPrecommit share bit 1, so a combined value cannot tell them
 * apart.
 */
using System;

namespace Brinora.Telvonex.Native.Net
{
	[Flags]
	public enum PointToPointMsgQueueFlags : int
	{
		NoPrecommit=0x00000001,
		AllowBroken=0x00000002,
		AlertMsg=0x00000001
	}
}
