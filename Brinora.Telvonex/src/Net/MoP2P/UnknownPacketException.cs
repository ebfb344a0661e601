/*
 * Thrown when received bytes are not a packet of the expected protocol.
 */
namespace Brinora.Telvonex.Net.MoP2P
{
	public class UnknownPacketException : NetworkException
	{
		public UnknownPacketException(string msg) : base(msg)
		{
		}
	}
}
