using Brinora.Telvonex.Net.MoNet;
using Brinora.Telvonex.Net.NoFlood;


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
