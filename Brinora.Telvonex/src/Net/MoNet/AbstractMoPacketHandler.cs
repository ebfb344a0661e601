/*
 * Fixes the handler's protocol to MoNet and builds MoPacket instances from MoRouteInfo routes.
 */
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Net.MoNet {
	public abstract class AbstractMoPacketHandler : AbstractPacketHandler {
		public override Protocal Protocal {
			get { return Protocal.MoNet; }
		}
		
		protected override IPacket DoCreatePacket(DeviceType type, RouteInfo info, string messageID, byte[] payload) {
			// Any other RouteInfo type throws InvalidCastException here.
			MoRouteInfo moInfo = (MoRouteInfo) info;
			return new MoPacket(moInfo.MsgType, 0u, messageID, payload, type);
		}

	}
}
