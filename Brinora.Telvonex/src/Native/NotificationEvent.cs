/*
 * System events a notification can be registered for, numbered 1 to 15; None, which is zero, means
 * no event.
 */
namespace Brinora.Telvonex.Native
{
	public enum NotificationEvent
	{
		None                = 0,
		TimeChange			= 1,
		SyncEnd				= 2, 
		OnACPower			= 3, 
		OffACPower			= 4, 
		NetConnect			= 5, 
		NetDisconnect			= 6, 
		DeviceChange			= 7, 
		IRDiscovered			= 8, 
		RS232Detected			= 9, 
		RestoreEnd			= 10, 
		Wakeup				= 11, 
		TimeZoneChange		= 12,
		MachineNameChange	= 13,
		RndisFNDetected		= 14,
		InternetProxyChange	= 15
	}
}
