/*
 * Connection states grouped by value: 0x10 connected, 0x20 to 0x2a disconnected or failed, the
 * 0x40s waiting to connect and the 0x80s waiting to disconnect.
 */
namespace Brinora.Telvonex.Native.Net
{
	public enum ConnectionStatus
	{
		Unknown          = 0x00,
		Connected        = 0x10,
		Disconnected     = 0x20,
		ConnectionFailed = 0x21,
		ConnectionCancelled = 0x22,
		ConnectionDisabled = 0x23,
		NoPathToDestination = 0x24,
		WaitingForPath   = 0x25,
		WaitingForPhone  = 0x26,
		PhoneOff         = 0x27,
		ConnectionLinkFailed = 0x2a,
		WaitingConnection= 0x40,
		WaitingForResource = 0x41,
		WaitingForNetwork = 0x42,
		WaitingDisconnection = 0x80,
		WaitingConnectionAbort = 0x81
	}
}
