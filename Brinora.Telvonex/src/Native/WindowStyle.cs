/*
 * Window start states; Show reuses SW.SHOW, so it stays equal to 5.
 */
namespace Brinora.Telvonex.Native
{
	public enum WindowStyle : int
	{
		Hidden=0,
		Maximized=3,
		Minimized=2,
		Normal=1,
		Show=SW.SHOW
	}
}
