// Stand-in for the app's server: the MOCALLBACK service. The call-back telephone service can't be had, so no call
// is placed: the talk-time estimate and the call's acceptance come from the balance the billing stand-in reports
// (none while unpaid), an accepted call is written to calls.txt in the data folder and ended at once.
using System;
using System.IO;
using System.Text;

namespace Brinora.Telvonex.Stubs.Server {
	public class MoCallbackService : IService {
		private const byte MAKE_CALL = 0x01, ESTIMATE_CALL_TIME = 0x02, ON_CALL_ENDED = 0x0A;
		// CallbackResult
		private const byte SUCCESS = 0, NOT_ENOUGH_MONEY = 1, CALL_REQUEST_FAILED = 3;
		// MoDollars a minute of talk
		public const int RATE = 10;
		private readonly TelvonexServer fServer;
		private readonly string fLog;

		public MoCallbackService(TelvonexServer server, string dataDir) {
			fServer = server;
			fLog = Path.Combine(dataDir, "calls.txt");
		}

		// The whole minutes a balance pays for.
		public static int TalkMinutes(int balance) {
			return balance < 0 ? 0 : balance / RATE;
		}

		// MAKE_CALL's result: a number missing, else the balance for at least one minute.
		public static byte Accept(string number, string myNumber, int balance) {
			if (number.Trim().TrimStart('+') == "" || myNumber.Trim().TrimStart('+') == "") return CALL_REQUEST_FAILED;
			return TalkMinutes(balance) > 0 ? SUCCESS : NOT_ENOUGH_MONEY;
		}

		// Requests: action, number to call, my number. Replies: ESTIMATE_CALL_TIME Int32 minutes;
		// MAKE_CALL byte result, Int32 balance, str message.
		public void Handle(Session session, Packet packet) {
			BinaryReader r = new BinaryReader(new MemoryStream(packet.Payload));
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			byte action = r.ReadByte();
			string number = Wire.ReadStr(r), myNumber = Wire.ReadStr(r);
			int balance = fServer.BillingPolicy.GetBalance(fServer.Accounts.Find(session.User));
			w.Write(action);
			switch (action) {
				case ESTIMATE_CALL_TIME:
					Wire.WriteInt(w, TalkMinutes(balance));
					break;
				case MAKE_CALL:
					byte result = Accept(number, myNumber, balance);
					w.Write(result);
					Wire.WriteInt(w, balance);
					Wire.WriteStr(w, "");
					session.Reply(packet, m.ToArray());
					if (result != SUCCESS) return;
					lock (this) File.AppendAllText(fLog, string.Join("\t", DateTime.UtcNow.ToString("s"), session.User, myNumber, number) + "\n", Encoding.UTF8);
					session.Send(Packet.Build(packet.Type, 0, Guid.NewGuid().ToString("N"), new byte[] { ON_CALL_ENDED }));
					return;
				default:
					fServer.DeliveryFailed(session, packet);
					return;
			}
			session.Reply(packet, m.ToArray());
		}
	}
}
