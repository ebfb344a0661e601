/*
 * Hands out ICommunicator instances, each a new MoNet Communicator.
 */
using Brinora.Telvonex.Net.MoNet;


namespace Brinora.Telvonex.Net {
	public class CommunicatorFactory 
	{
		protected CommunicatorFactory()
		{
		
		}

        public static ICommunicator CreateCommunicator()
		{
			return new MoNet.Communicator();
		}
	}
}
