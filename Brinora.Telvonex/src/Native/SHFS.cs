/*
 * Show and hide bits for the taskbar, the input panel button and the start icon.
 */
namespace Brinora.Telvonex.Native
{
	public enum SHFS 
	{
		SHOWTASKBAR			= 0x0001,
		HIDETASKBAR			= 0x0002,
		SHOWSIPBUTTON		= 0x0004,
		HIDESIPBUTTON		= 0x0008,
		SHOWSTARTICON		= 0x0010,
		HIDESTARTICON		= 0x0020
	}
}
