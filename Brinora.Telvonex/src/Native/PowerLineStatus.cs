/*
 * Power line status codes, with Unknown set to 0xFF.
 */
namespace Brinora.Telvonex.Native
{
	public enum PowerLineStatus : byte
	{
		Offline    = 0x00,
		Online     = 0x01,
		BackupPower= 0x02,
		Unknown    = 0xFF
	}
}
