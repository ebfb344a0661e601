// Stand-in for the app's server: the CHAT service, the gateway to third-party IM networks. Those networks
// can't be had here, so it keeps a stand-in network of its own in <data>/chat/:
//   network.txt     type, account ID, password, needs a verification code (0/1), contact IDs (comma-separated)
//   registered.txt  Telvonex user, type, account ID, password given when it was added
//   undelivered.txt type, from, to, text (escaped): messages to a contact nobody had signed in
// An account is online while a client has it signed in; its contacts see that through their lists.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Brinora.Telvonex.Stubs.Server {
	public class ChatService : IService {
		public const byte CHAT = 1, GET_ONLINE_CONTACTS = 2, GET_OFFLINE_CONTACTS = 3, LOGIN = 4, LOGOUT = 5, GET_MYACCOUNTS = 6,
			ON_CONTACT_UPDATED = 7, REGISTER_ACCOUNT = 9, ON_DISCONNECTED = 10, DELETE_ACCOUNT = 11, ADD_CONTACT = 12,
			DELETE_CONTACT = 13, GET_VCODE = 14, CONTINUE_LOGIN_WITH_VCODE = 15;
		public const byte PWD = 1, PRESENCE = 3, OFFLINE = 0, ONLINE = 1;
		public const byte SUCCEED = 0, LOGIN_PWD_INVALID = 2, LOGIN_UNKNOWN_ERR = 3, NEED_VCODE = 6, REG_PWD_INVALID = 1, KICKED = 1;
		private static readonly string[] TYPES = { "", "MSN", "GTALK", "YAHOO", "ICQ", "AOL", "ICHAT", "JABBER", "QQ" };

		public readonly DataFile Network, Registered, Undelivered;
		private readonly Dictionary<string, Session> fSignedIn = new Dictionary<string, Session>();
		private readonly Dictionary<string, string> fCodes = new Dictionary<string, string>();
		private readonly Random fRandom = new Random();
		private int fPushes;

		// A network account as the wire names it: type byte and ID.
		public class Uir {
			public byte Type;
			public string Id, Pwd;
			public string Key { get { return TypeName(Type) + "\t" + Id; } }
		}

		public ChatService(TelvonexServer server, string dataDir) {
			string dir = Path.Combine(dataDir, "chat");
			Network = new DataFile(dir, "network.txt", "type\taccount\tpassword\tvcode\tcontacts");
			Registered = new DataFile(dir, "registered.txt", "user\ttype\taccount\tpassword");
			Undelivered = new DataFile(dir, "undelivered.txt", "type\tfrom\tto\ttext");
			server.SessionClosed += s => { foreach (string key in KeysOf(s)) SignOut(key, s); };
		}

		public static string TypeName(byte type) { return type < TYPES.Length ? TYPES[type] : type.ToString(); }

		public void Handle(Session s, Packet p) {
			BinaryReader r = new BinaryReader(new MemoryStream(p.Payload));
			byte action = r.ReadByte();
			Uir a = action == GET_MYACCOUNTS ? null : ReadUir(r);
			string[] net = a == null ? null : NetRow(a.Type, a.Id);
			switch (action) {
				case GET_MYACCOUNTS:
					MemoryStream m = new MemoryStream();
					foreach (string[] row in Registered.Rows())
						if (row[0] == s.User) WriteUir(new BinaryWriter(m), (byte)Array.IndexOf(TYPES, row[1]), row[2], -1);
					s.Reply(p, Body(GET_MYACCOUNTS, m.ToArray()));
					break;
				case REGISTER_ACCOUNT:
					bool ok = net != null && net[2] == a.Pwd;
					if (ok) Registered.Change(rows => {
						rows.RemoveAll(row => row[0] == s.User && row[1] + "\t" + row[2] == a.Key);
						rows.Add(new string[] { s.User, TypeName(a.Type), a.Id, a.Pwd });
					});
					s.Reply(p, Body(REGISTER_ACCOUNT, UirBytes(a, -1), new byte[] { ok ? SUCCEED : REG_PWD_INVALID }));
					break;
				case DELETE_ACCOUNT:
					Registered.Change(rows => rows.RemoveAll(row => row[0] == s.User && row[1] + "\t" + row[2] == a.Key));
					SignOut(a.Key, s);
					break;
				case LOGIN:
					Login(s, p, a, net, null);
					break;
				case CONTINUE_LOGIN_WITH_VCODE:
					Login(s, p, a, net, Wire.ReadStr(r));
					break;
				case GET_VCODE:
					string code;
					lock (fCodes) {
						if (r.ReadByte() == 1 || !fCodes.TryGetValue(a.Key, out code)) fCodes[a.Key] = code = fRandom.Next(1000, 10000).ToString();
					}
					byte[] image = DrawCode(code);
					s.Reply(p, Body(GET_VCODE, UirBytes(a, -1), Wire.Ints(image.Length), image));
					break;
				case LOGOUT:
					SignOut(a.Key, s);
					break;
				case GET_ONLINE_CONTACTS:
				case GET_OFFLINE_CONTACTS:
					m = new MemoryStream();
					WriteUir(new BinaryWriter(m), a.Type, a.Id, -1);
					foreach (string id in Contacts(net)) {
						bool online = SignedIn(TypeName(a.Type) + "\t" + id) != null;
						if (online == (action == GET_ONLINE_CONTACTS)) WriteUir(new BinaryWriter(m), a.Type, id, online ? ONLINE : OFFLINE);
					}
					s.Reply(p, Body(action, m.ToArray()));
					break;
				case ADD_CONTACT:
				case DELETE_CONTACT:
					string contact = Wire.ReadStr(r);
					if (net == null) break;
					Network.Change(rows => {
						string[] row = rows.Find(x => x[0] + "\t" + x[1] == a.Key);
						List<string> ids = new List<string>(Contacts(row));
						ids.Remove(contact);
						if (action == ADD_CONTACT) ids.Add(contact);
						rows[rows.IndexOf(row)] = new string[] { row[0], row[1], row[2], row[3], string.Join(",", ids.ToArray()) };
					});
					if (action == ADD_CONTACT)
						Push(s, Body(ON_CONTACT_UPDATED, UirBytes(a, -1), UirBytes(new Uir { Type = a.Type, Id = contact },
							SignedIn(TypeName(a.Type) + "\t" + contact) != null ? ONLINE : OFFLINE)));
					break;
				case CHAT:
					Uir to = ReadUir(r);
					byte[] text = r.ReadBytes(r.ReadByte() << 24 | r.ReadByte() << 16 | r.ReadByte() << 8 | r.ReadByte());
					if (SignedIn(a.Key) != s) break;
					Session target = SignedIn(TypeName(a.Type) + "\t" + to.Id);
					if (target != null) Deliver(target, a.Type, a.Id, to.Id, text);
					else Undelivered.Change(rows => rows.Add(new string[] { TypeName(a.Type), a.Id, to.Id, Uri.EscapeDataString(Encoding.UTF8.GetString(text)) }));
					break;
			}
		}

		private void Login(Session s, Packet p, Uir a, string[] net, string code) {
			string[] reg = Registered.Find(row => row[0] == s.User && row[1] + "\t" + row[2] == a.Key);
			byte result = reg == null || net == null ? LOGIN_UNKNOWN_ERR : reg[3] != net[2] ? LOGIN_PWD_INVALID : SUCCEED;
			if (result == SUCCEED && net[3] == "1") {
				string expected;
				lock (fCodes) {
					fCodes.TryGetValue(a.Key, out expected);
					// a code is good once; a wrong one is drawn anew
					if (code != null) fCodes.Remove(a.Key);
				}
				if (code == null || code != expected) result = NEED_VCODE;
			}
			Session old = null;
			if (result == SUCCEED) lock (fSignedIn) {
				fSignedIn.TryGetValue(a.Key, out old);
				fSignedIn[a.Key] = s;
			}
			s.Reply(p, Body(LOGIN, UirBytes(a, -1), new byte[] { result }));
			if (result != SUCCEED) return;
			if (old != null && old != s) Push(old, Body(ON_DISCONNECTED, UirBytes(a, -1), new byte[] { KICKED }));
			Undelivered.Change(rows => rows.RemoveAll(row => {
				if (row[0] + "\t" + row[2] != a.Key) return false;
				Deliver(s, a.Type, row[1], a.Id, Encoding.UTF8.GetBytes(Uri.UnescapeDataString(row[3])));
				return true;
			}));
			PresenceChanged(a, ONLINE);
		}

		private void SignOut(string key, Session s) {
			lock (fSignedIn) {
				Session cur;
				if (!fSignedIn.TryGetValue(key, out cur) || cur != s) return;
				fSignedIn.Remove(key);
			}
			string[] k = key.Split('\t');
			PresenceChanged(new Uir { Type = (byte)Array.IndexOf(TYPES, k[0]), Id = k[1] }, OFFLINE);
		}

		// Tells every signed-in account that lists a among its contacts.
		private void PresenceChanged(Uir a, byte presence) {
			foreach (string[] row in Network.Rows()) {
				Session watcher = SignedIn(row[0] + "\t" + row[1]);
				if (watcher != null && row[0] == TypeName(a.Type) && Array.IndexOf(Contacts(row), a.Id) >= 0)
					Push(watcher, Body(ON_CONTACT_UPDATED, UirBytes(new Uir { Type = a.Type, Id = row[1] }, -1), UirBytes(a, presence)));
			}
		}

		// An incoming message names the sender as the contact first, then the receiving account.
		private void Deliver(Session s, byte type, string from, string to, byte[] text) {
			Push(s, Body(CHAT, UirBytes(new Uir { Type = type, Id = from }, -1), UirBytes(new Uir { Type = type, Id = to }, -1), Wire.Ints(text.Length), text));
		}

		private void Push(Session s, byte[] payload) {
			s.Send(Packet.Build(MessageType.CHAT, 0, "chat" + System.Threading.Interlocked.Increment(ref fPushes), payload));
		}

		private Session SignedIn(string key) {
			Session s;
			lock (fSignedIn) return fSignedIn.TryGetValue(key, out s) ? s : null;
		}

		private List<string> KeysOf(Session s) {
			List<string> keys = new List<string>();
			lock (fSignedIn) foreach (KeyValuePair<string, Session> e in fSignedIn) if (e.Value == s) keys.Add(e.Key);
			return keys;
		}

		private string[] NetRow(byte type, string id) {
			return Network.Find(row => row[0] == TypeName(type) && row[1] == id);
		}

		private static string[] Contacts(string[] row) {
			return row == null || row.Length < 5 || row[4].Length == 0 ? new string[0] : row[4].Split(',');
		}

		// [u8 type][u8 len][ID][u8 n]{[u8 tag][value]}: PRESENCE is [u8 1][u8 value], the others [u8 len][UTF-8].
		public static Uir ReadUir(BinaryReader r) {
			Uir u = new Uir { Type = r.ReadByte(), Id = Wire.ReadStr(r) };
			for (int n = r.ReadByte(); n > 0; n--) {
				byte tag = r.ReadByte();
				string value = Wire.ReadStr(r);
				if (tag == PWD) u.Pwd = value;
			}
			return u;
		}

		// Writes the presence field when presence is not negative, else no field.
		private static void WriteUir(BinaryWriter w, byte type, string id, int presence) {
			w.Write(type);
			Wire.WriteStr(w, id);
			if (presence < 0) w.Write((byte)0);
			else w.Write(new byte[] { 1, PRESENCE, 1, (byte)presence });
		}

		private static byte[] UirBytes(Uir u, int presence) {
			MemoryStream m = new MemoryStream();
			WriteUir(new BinaryWriter(m), u.Type, u.Id, presence);
			return m.ToArray();
		}

		private static byte[] Body(byte action, params byte[][] parts) {
			MemoryStream m = new MemoryStream();
			m.WriteByte(action);
			foreach (byte[] b in parts) m.Write(b, 0, b.Length);
			return m.ToArray();
		}

		// The digits the server expects, drawn as a PNG.
		private static byte[] DrawCode(string code) {
			using (Bitmap bmp = new Bitmap(80, 30))
			using (Graphics g = Graphics.FromImage(bmp))
			using (Font font = new Font(FontFamily.GenericMonospace, 16, FontStyle.Bold)) {
				g.Clear(Color.White);
				g.DrawString(code, font, Brushes.Black, 4, 3);
				MemoryStream m = new MemoryStream();
				bmp.Save(m, ImageFormat.Png);
				return m.ToArray();
			}
		}
	}
}
