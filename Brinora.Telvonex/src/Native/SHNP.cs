/*
 * Notification priority codes placed in SHNOTIFICATIONDATA's npPriority field; ICONIC is zero.
 */
namespace Brinora.Telvonex.Native
{
	/// <summary>
	/// Native Notification priorities.
	/// </summary>
	enum SHNP
	{
		INFORM = 0x1B1,
		ICONIC = 0x00
	}
}
