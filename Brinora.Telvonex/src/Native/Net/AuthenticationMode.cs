/*
 * Wireless authentication modes; the valid modes are 0 to 5, that is, any value below
 * Ndis802_11AuthModeMax.
 */
namespace Brinora.Telvonex.Native.Net
{
	public enum AuthenticationMode : int
	{
		Ndis802_11AuthModeOpen = 0x0,	
		Ndis802_11AuthModeShared = 0x1,
		Ndis802_11AuthModeAutoSwitch = 0x2,
		Ndis802_11AuthModeWPA = 0x3,
		Ndis802_11AuthModeWPAPSK = 0x4,
		Ndis802_11AuthModeWPANone = 0x5,
		Ndis802_11AuthModeMax = 0x6, // Not a real mode, defined as an upper bound
	}
}
