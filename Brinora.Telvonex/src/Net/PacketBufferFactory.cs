/*
 * Returns a new MoPaceketBuffer per call; the class cannot be instantiated.
 */
using Brinora.Telvonex.Net.MoNet;

namespace Brinora.Telvonex.Net
{
	public sealed class PacketBufferFactory
	{
		public static PacketBuffer CreatePacektBuffer()
		{
			return new MoPaceketBuffer();
		}

		private PacketBufferFactory()
		{
		}
	}
}
