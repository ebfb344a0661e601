// Stand-in for the app's server: the user's desktop agent on the server side. An agent logs in as its user with
// device type 1 (DESKTOP) in byte 23 of the passkey and is kept apart from the phone. The server relays the phone's
// MOBILE_DESKTOP and ORGANIZER packets to the agent and the agent's DESKTOP_MOBILE packets to the phone, and pushes
// the desktop status to the phone as a CONTACT packet [byte ContactOnlineStatus] when the agent comes and goes.
// With no agent, ORGANIZER is answered with Action ERROR and a MOBILE_DESKTOP packet with a delivery failure.
using System.Collections.Generic;

namespace Brinora.Telvonex.Stubs.Server {
	public partial class TelvonexServer {
		public const byte DEVICE_DESKTOP = 1;
		// ContactOnlineStatus: bit 0 is the desktop
		public const byte STATUS_MOBILE = 2, STATUS_BOTH = 3;
		private readonly Dictionary<string, Session> fDesktops = new Dictionary<string, Session>();

		private void DesktopLogin(Session s, Account a) {
			Session old;
			lock (fDesktops) {
				fDesktops.TryGetValue(a.Id, out old);
				s.User = a.Id;
				fDesktops[a.Id] = s;
			}
			if (old != null && old != s) old.Close();
			s.Send(Packet.Sys(SysMsgType.LOGINRESULT, Wire.Ints(LoginResult.SUCCEED, a.Level, a.Flag, a.Balance, 0, 0)));
			PushDesktopStatus(a.Id, STATUS_BOTH);
		}

		internal void DesktopDropped(Session s) {
			lock (fDesktops) {
				Session cur;
				if (s.User == null || !fDesktops.TryGetValue(s.User, out cur) || cur != s) return;
				fDesktops.Remove(s.User);
			}
			PushDesktopStatus(s.User, STATUS_MOBILE);
		}

		private void PushDesktopStatus(string user, byte status) {
			Session phone = SessionOf(user);
			if (phone != null) phone.Send(Packet.Build(MessageType.CONTACT, 0, "", new byte[] { status }));
		}

		internal Session DesktopOf(string user) {
			Session s;
			lock (fDesktops) return user != null && fDesktops.TryGetValue(user, out s) ? s : null;
		}
	}

	// ORGANIZER and MOBILE_DESKTOP from the phone, DESKTOP_MOBILE from the agent.
	public class DesktopRelay : IService {
		private readonly TelvonexServer fServer;

		public DesktopRelay(TelvonexServer server) {
			fServer = server;
			server.SessionClosed += server.DesktopDropped;
		}

		public void Handle(Session session, Packet packet) {
			Session to = fServer.DesktopOf(session.User) == session ? fServer.SessionOf(session.User) : fServer.DesktopOf(session.User);
			if (to != null) {
				to.Send(packet.Raw);
			} else if (packet.Type == MessageType.ORGANIZER) {
				// [FolderIndex][Action ERROR]
				session.Reply(packet, new byte[] { packet.Payload.Length > 0 ? packet.Payload[0] : (byte)0, 0 });
			} else if (packet.Type == MessageType.MOBILE_DESKTOP) {
				// failed as the agent's answer would come, so the phone routes it by the real type
				byte[] raw = (byte[])packet.Raw.Clone();
				raw[3] = MessageType.DESKTOP_MOBILE;
				fServer.DeliveryFailed(session, new Packet { Raw = raw });
			}
		}
	}
}
