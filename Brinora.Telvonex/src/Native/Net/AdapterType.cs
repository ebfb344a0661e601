/*
 * Network adapter type codes; the values are not contiguous.
 */
namespace Brinora.Telvonex.Native.Net
{
	public enum AdapterType
	{
		Other = 1,
		Ethernet = 6,
		TokenRing = 9,
		FDDI = 15,
		PPP = 23,
		Loopback = 24,
		SLIP = 28
	}
}
