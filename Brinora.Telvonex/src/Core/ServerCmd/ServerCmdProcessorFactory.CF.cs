using Brinora.Telvonex.Net;

namespace Brinora.Telvonex.Core.ServerCmd {
    public class ServerCmdProcessorFactory {

        public static IPacketProcessor Create() {
            return new Core.ServerCmd.MoNet.MoServerMsgHandler();
        }
    }
}
