/*
 * Negative offsets selecting which window value to read or write; ID is listed out of numeric
 * order.
 */
namespace Brinora.Telvonex.Native
{
	/// <summary>
	/// GetWindowLong() Constants
	/// </summary>
	public enum GWL : int
	{
        WNDPROC		= -4,
        HINSTANCE	= -6,
        HWNDPARENT	= -8,
        STYLE		= -16,
        EXSTYLE		= -20,
        USERDATA	= -21,
        ID			= -12
	}
}
