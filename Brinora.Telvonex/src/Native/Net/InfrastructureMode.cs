/*
 * Wireless network modes: ad hoc, infrastructure or automatic.
 */
namespace Brinora.Telvonex.Native.Net
{
	public enum InfrastructureMode : int
	{
		AdHoc = 0, 
		Infrastructure = 1,
		AutoUnknown = 2, 
	}
}
