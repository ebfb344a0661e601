// Stand-in for the app's server: the service interface and the BILLING service. Billing answers unpaid;
// only test code may replace the IBillingPolicy.
using System.IO;

namespace Brinora.Telvonex.Stubs.Server {
	// A component's service: handles the packets of one MessageType from a logged-in session.
	public interface IService {
		void Handle(Session session, Packet packet);
	}

	public interface IBillingPolicy {
		string GetPrice(Account account);
		// A GetVerCodeResult: 0 OK (code sent, ask the user for it), 1 TOO_FREQUENTLY, 2 UNKNOWN_ERROR, 3 LIMITTED_UPDATE.
		byte RequestUpgradeCode(Account account, string mobile);
		// True when the upgrade is verified and paid.
		bool VerifyUpgrade(Account account, string code);
		// The credit a PIN adds; 0 or less refuses it.
		int Topup(Account account, string pin);
		// The MoDollars the user has: GET_MODOLLARS reports them and MOCALLBACK calls need them.
		int GetBalance(Account account);
	}

	// The default: nothing is ever paid.
	public class UnpaidBillingPolicy : IBillingPolicy {
		public string GetPrice(Account account) { return "5.00 USD"; }
		public byte RequestUpgradeCode(Account account, string mobile) { return 0; }
		public bool VerifyUpgrade(Account account, string code) { return false; }
		public int Topup(Account account, string pin) { return 0; }
		public int GetBalance(Account account) { return 0; }
	}

	public class BillingService : IService {
		private const byte GET_PRICE = 1, GET_UPGRADE_VERIFICATION_CODE = 2, VERIFY_AND_UPGRADE = 3, GET_MODOLLARS = 50;
		private const byte VERIFY_OK = 0, VERIFY_WRONG_CODE = 1;
		private readonly TelvonexServer fServer;

		public BillingService(TelvonexServer server) {
			fServer = server;
		}

		public void Handle(Session session, Packet packet) {
			BinaryReader r = new BinaryReader(new MemoryStream(packet.Payload));
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			IBillingPolicy policy = fServer.BillingPolicy;
			Account account = fServer.Accounts.Find(session.User);
			byte action = r.ReadByte();
			w.Write(action);
			switch (action) {
				case GET_PRICE:
					Wire.WriteStr(w, policy.GetPrice(account));
					break;
				case GET_UPGRADE_VERIFICATION_CODE:
					w.Write(policy.RequestUpgradeCode(account, Wire.ReadStr(r)));
					break;
				case VERIFY_AND_UPGRADE:
					bool ok = policy.VerifyUpgrade(account, Wire.ReadStr(r));
					if (ok) fServer.Accounts.Update(account.Id, a => { a.Level = UserLevel.VIP; a.Flag = UserFlag.NORMAL; });
					w.Write(ok ? VERIFY_OK : VERIFY_WRONG_CODE);
					break;
				case GET_MODOLLARS:
					Wire.WriteInt(w, policy.GetBalance(account));
					break;
				default:
					// SEND_SMS and unknown actions: this stand-in sends no SMS.
					fServer.DeliveryFailed(session, packet);
					return;
			}
			session.Reply(packet, m.ToArray());
		}
	}
}
