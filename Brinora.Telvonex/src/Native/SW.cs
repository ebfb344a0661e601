/*
 * Window show commands; the values have gaps, so only the listed ones are defined here.
 */
namespace Brinora.Telvonex.Native
{
	/// <summary>
	/// ShowWindow() Constants
	/// </summary>
	public enum SW : int
	{
		HIDE            = 0,
		SHOWNORMAL      = 1,
		SHOWNOACTIVATE  = 4,
		SHOW            = 5,
		MINIMIZE        = 6,
		SHOWNA          = 8,
		SHOWMAXIMIZED   = 11,
		MAXIMIZE        = 12,
		RESTORE         = 13
	}
}
