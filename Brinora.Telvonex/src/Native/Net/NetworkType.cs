/*
 * Wireless physical layer types, numbered 0 to 3.
 */
namespace Brinora.Telvonex.Native.Net
{
	public enum NetworkType : int
	{
		FH = 0,
		DS = 1,
		OFDM5 = 2,
		OFDM24 = 3,
	}
}
