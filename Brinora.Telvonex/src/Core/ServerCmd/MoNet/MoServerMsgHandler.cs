/*
 * Handles MoNet system messages. When a close-connection message arrives, it reads a reason code
 * from the payload, shows the matching dialog and then logs out. Other system messages pass
 * through with no effect.
 */
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Net.MoNet;

namespace Brinora.Telvonex.Core.ServerCmd.MoNet
{
	public class MoServerMsgHandler : IPacketProcessor
	{
		/// <summary>
		/// The single route entry that subscribes this handler to SYSTEM messages. The same shared
		/// array is returned on each call.
		/// </summary>
		private static readonly RouteInfo[] SYS_MSG_ROUTE_INFO = new RouteInfo[]{ new MoRouteInfo(MessageType.SYSTEM) };

		public MoServerMsgHandler()
		{
		}

		public Protocal Protocal
		{
			get
			{
				return Protocal.MoNet;
			}
		}

		public void Process(IPacket packet)
		{
			if (packet.Protocal != this.Protocal)
			{
				throw new IncompatibleProtocalException(packet.Protocal, this.Protocal);
			}
			else
			{
				MoPacket movPacket = (MoPacket)packet;
				if (movPacket.IsSysMsg)
				{
					if (movPacket.IsSysMsgType(SysMsgType.CLOSECONNECTION))
					{
						Brinora.Telvonex.IO.MoBinaryReader reader = new Brinora.Telvonex.IO.MoBinaryReader(new System.IO.MemoryStream(movPacket.Payload));
						// The reason is the first Int32 of the payload. Code 1 shows the kicked
						// dialog and every other value shows the disconnect dialog. Logout follows
						// in both cases.
						int reason = reader.ReadInt32();

						switch (reason)
						{
							case 1 :
								MoApp.INST.PopKickedDlg();
								break;
							case 2 :
								MoApp.INST.PopDisconnectDlg();
								break;
							default :							
								MoApp.INST.PopDisconnectDlg();
								break;
						}						
						MoApp.INST.Logout();
					}					
				}
			}
		}

		public RouteInfo[] GetPacketsRouteInfo()
		{
			return SYS_MSG_ROUTE_INFO;
		}
	}
}
