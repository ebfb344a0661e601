// Stand-in for the app's server: the MOCHAT service, the buddy network between the accounts of accounts.txt.
// It keeps in <data>/mochat/:
//   profiles.txt  UIR ID, account, nick, full name, e-mail, address, phone, home page, gender (0/1/2), birthday
//   friends.txt   requester, requested, approved (0/1)
//   pictures/<UIR ID>.jpg and contacts/<account>.bin (the contact list a user uploaded, as sent)
// A user is online while logged in; friends hear of it, and messages go only between connected friends.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Brinora.Telvonex.Stubs.Server {
	public class MoChatService : IService {
		public const byte SEND_MSG = 0x01, GET_MY_FRIEND = 0x02, ADD_FRIEND = 0x04, APPROVE_FRIEND = 0x05, UPDATE_FRIEND = 0x06,
			NEW_FRIEND_REQ = 0x07, DEL_FRIEND = 0x08, CHANGE_STATUS = 0x09, CHANGE_UIR = 0x0b, SEARCH = 0x0c,
			SAVE_CONTACT_LIST = 0x1a, RETRIEVE_CONTACT_LIST = 0x1b, GET_PICTURE = 0x1c, UPLOAD_PICTURE = 0x1d;
		public const string WAITING_APPROVAL = "1", TO_BE_APPROVED = "2", APPROVED = "3";
		private const int MAX_PICTURE = 512 * 1024;
		// profile columns after UIR ID and account, by their field tags
		private static readonly byte[] PROFILE_TAGS = { 4, 5, 6, 7, 8, 9, 10, 11 };

		private readonly TelvonexServer fServer;
		private readonly string fDir;
		public readonly DataFile Profiles, Friends;
		private readonly HashSet<Session> fAnnounced = new HashSet<Session>();
		private int fVersion = 1, fPushes;

		public MoChatService(TelvonexServer server, string dataDir) {
			fServer = server;
			fDir = Path.Combine(dataDir, "mochat");
			Profiles = new DataFile(fDir, "profiles.txt", "uirid\taccount\tnick\tfullname\temail\taddress\tphone\thomepage\tgender\tbirthday");
			Friends = new DataFile(fDir, "friends.txt", "requester\trequested\tapproved");
			Directory.CreateDirectory(Path.Combine(fDir, "pictures"));
			Directory.CreateDirectory(Path.Combine(fDir, "contacts"));
			server.SessionClosed += s => {
				lock (fAnnounced) if (!fAnnounced.Remove(s)) return;
				if (fServer.SessionOf(s.User) == null) ToFriends(Profile(s.User), CHANGE_STATUS);
			};
		}

		public void Handle(Session s, Packet p) {
			BinaryReader r = new BinaryReader(new MemoryStream(p.Payload));
			byte action = r.ReadByte();
			r.ReadByte(); // compressed: the client never compresses
			string[] me = Profile(s.User);
			bool first;
			lock (fAnnounced) first = fAnnounced.Add(s);
			if (first) ToFriends(me, CHANGE_STATUS);
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			switch (action) {
				case GET_MY_FRIEND:
					List<string[]> friends = FriendsOf(s.User);
					Wire.WriteInt(w, fVersion);
					WriteShort(w, friends.Count + 1);
					WriteContact(w, me, APPROVED, true);
					foreach (string[] f in friends) WriteContact(w, f, Status(s.User, f[1]), Online(f[1]));
					s.Reply(p, Body(action, m));
					break;
				case SEND_MSG:
					Wire.ReadInt(r);
					string[] to = ById(Wire.ReadInt(r));
					if (to == null || Status(s.User, to[1]) != APPROVED || !Online(to[1])) break;
					Wire.WriteInt(w, int.Parse(me[0]));
					Wire.WriteInt(w, int.Parse(to[0]));
					w.Write(r.ReadBytes(p.Payload.Length));
					Push(to[1], Body(action, m));
					break;
				case ADD_FRIEND:
					string[] target = Profile(Wire.ReadStr(r));
					if (target == null || target[1] == s.User || Status(s.User, target[1]) == APPROVED || Status(s.User, target[1]) == WAITING_APPROVAL) break;
					if (Status(s.User, target[1]) == TO_BE_APPROVED) Approve(me, target);
					else {
						Friends.Change(rows => rows.Add(new[] { s.User, target[1], "0" }));
						Changed(me, target, NEW_FRIEND_REQ);
					}
					break;
				case APPROVE_FRIEND:
					target = ById(Wire.ReadInt(r));
					if (target != null && Status(s.User, target[1]) == TO_BE_APPROVED) Approve(me, target);
					break;
				case DEL_FRIEND:
					target = ById(Wire.ReadInt(r));
					if (target == null) break;
					Friends.Change(rows => rows.RemoveAll(x => Pair(x, s.User, target[1])));
					fVersion++;
					Push(target[1], Body(action, new MemoryStream(Wire.Ints(int.Parse(me[0])))));
					Push(s.User, Body(action, new MemoryStream(Wire.Ints(int.Parse(target[0])))));
					break;
				case CHANGE_UIR:
					Dictionary<byte, string> fields = ReadContact(r);
					Profiles.Change(rows => {
						string[] row = rows.Find(x => x[1] == s.User);
						for (int i = 0; i < PROFILE_TAGS.Length; i++)
							if (fields.ContainsKey(PROFILE_TAGS[i])) row[i + 2] = Clean(fields[PROFILE_TAGS[i]]);
					});
					ToFriends(Profile(s.User), UPDATE_FRIEND);
					break;
				case SEARCH:
					int offset = Wire.ReadInt(r), count = r.ReadByte() << 8 | r.ReadByte();
					Dictionary<byte, string> conds = new Dictionary<byte, string>();
					while (r.BaseStream.Position < r.BaseStream.Length) conds[r.ReadByte()] = ReadStr16(r);
					List<string[]> found = Profiles.Rows().FindAll(x => x[1] != s.User && Found(x, conds));
					Wire.WriteInt(w, found.Count);
					Wire.WriteInt(w, offset);
					found = found.GetRange(Math.Min(offset, found.Count), Math.Max(0, Math.Min(count, found.Count - offset)));
					WriteShort(w, found.Count);
					foreach (string[] f in found) WriteContact(w, f, Status(s.User, f[1]), Online(f[1]));
					s.Reply(p, Body(action, m));
					break;
				case SAVE_CONTACT_LIST:
					File.WriteAllBytes(ContactsFile(s.User), r.ReadBytes(p.Payload.Length));
					break;
				case RETRIEVE_CONTACT_LIST:
					w.Write(File.Exists(ContactsFile(s.User)) ? File.ReadAllBytes(ContactsFile(s.User)) : Wire.Ints(0));
					s.Reply(p, Body(action, m));
					break;
				case GET_PICTURE:
					string[] of = ById(Wire.ReadInt(r));
					int width = r.ReadByte() << 8 | r.ReadByte(), height = r.ReadByte() << 8 | r.ReadByte();
					byte[] image = of == null || !File.Exists(PictureFile(of[0])) ? new byte[0] : Scaled(File.ReadAllBytes(PictureFile(of[0])), width, height);
					Wire.WriteInt(w, of == null ? 0 : int.Parse(of[0]));
					Wire.WriteInt(w, image.Length);
					w.Write(image);
					s.Reply(p, Body(action, m));
					break;
				case UPLOAD_PICTURE:
					Wire.ReadInt(r);
					byte[] picture = r.ReadBytes(Wire.ReadInt(r));
					byte status = picture.Length > MAX_PICTURE ? (byte)1 : Scaled(picture, 0, 0).Length == 0 ? (byte)2 : (byte)0;
					if (status == 0) {
						File.WriteAllBytes(PictureFile(me[0]), picture);
						ToFriends(me, UPDATE_FRIEND);
					}
					w.Write(status);
					s.Reply(p, Body(action, m));
					break;
			}
		}

		// The profile of an account of accounts.txt, made on first use; null for an unknown account.
		public string[] Profile(string account) {
			if (account == null || fServer.Accounts.Find(account) == null) return null;
			account = account.ToLowerInvariant();
			string[] row = Profiles.Find(x => x[1] == account);
			if (row != null) return row;
			Profiles.Change(rows => {
				if (rows.Exists(x => x[1] == account)) return;
				int id = 0;
				foreach (string[] x in rows) id = Math.Max(id, int.Parse(x[0]));
				rows.Add(new[] { (id + 1).ToString(), account, account.Split('@')[0], "", "", "", "", "", "0", "" });
			});
			return Profiles.Find(x => x[1] == account);
		}

		private string[] ById(int uirId) {
			return Profiles.Find(x => x[0] == uirId.ToString());
		}

		private static bool Pair(string[] row, string a, string b) {
			return row[0] == a && row[1] == b || row[0] == b && row[1] == a;
		}

		// The friend's approval status as the viewer sees it; null when they are not linked.
		public string Status(string viewer, string friend) {
			string[] row = Friends.Find(x => Pair(x, viewer, friend));
			return row == null ? null : row[2] == "1" ? APPROVED : row[0] == viewer ? WAITING_APPROVAL : TO_BE_APPROVED;
		}

		private List<string[]> FriendsOf(string account) {
			List<string[]> list = new List<string[]>();
			foreach (string[] row in Friends.Rows()) {
				string other = row[0] == account ? row[1] : row[1] == account ? row[0] : null;
				if (other != null && Profile(other) != null) list.Add(Profile(other));
			}
			return list;
		}

		private bool Online(string account) {
			return fServer.SessionOf(account) != null;
		}

		private void Approve(string[] me, string[] requester) {
			Friends.Change(rows => rows.Find(x => Pair(x, me[1], requester[1]))[2] = "1");
			Changed(me, requester, UPDATE_FRIEND);
		}

		// After a change between two users: each is told of the other, the first's own copy as an update.
		private void Changed(string[] me, string[] other, byte toOther) {
			fVersion++;
			Push(me[1], Body(UPDATE_FRIEND, Contact(other, Status(me[1], other[1]), Online(other[1]))));
			Push(other[1], Body(toOther, Contact(me, Status(other[1], me[1]), Online(me[1]))));
		}

		// Tells the user's online friends of the user's profile and presence.
		private void ToFriends(string[] user, byte action) {
			foreach (string[] f in FriendsOf(user[1]))
				Push(f[1], Body(action, Contact(user, Status(f[1], user[1]), Online(user[1]))));
		}

		private void Push(string account, byte[] payload) {
			Session s = fServer.SessionOf(account);
			if (s != null) s.Send(Packet.Build(MessageType.MOCHAT, 0, "mochat" + System.Threading.Interlocked.Increment(ref fPushes), payload));
		}

		private static bool Matches(string[] profile, Dictionary<byte, string> conds) {
			foreach (KeyValuePair<byte, string> c in conds) {
				string v = c.Value;
				switch (c.Key) {
					case 1: if (v != "0" && v != "" && profile[8] != v) return false; break;
					case 3:
					case 4:
						DateTime birthday;
						int age, limit;
						if (!int.TryParse(v, out limit)) break;
						// a profile that gives no birthday matches any age
						if (!DateTime.TryParse(profile[9], out birthday)) break;
						age = DateTime.Today.Year - birthday.Year - (DateTime.Today.DayOfYear < birthday.DayOfYear ? 1 : 0);
						if (c.Key == 3 ? age < limit : age > limit) return false;
						break;
					case 5: if (!Has(profile[4], v)) return false; break;
					case 6: if (!Has(profile[2], v) && !Has(profile[1], v)) return false; break;
					case 7: if (!Has(profile[3], v)) return false; break;
					// a profile that names no place matches any place
					case 8: if (profile[5] != "" && !profile[5].Equals(v, StringComparison.OrdinalIgnoreCase)) return false; break;
				}
			}
			return true;
		}

		// Conditions that need the running server: online only, with a picture only.
		private bool Found(string[] profile, Dictionary<byte, string> conds) {
			string v;
			if (conds.TryGetValue(2, out v) && v == "1" && !Online(profile[1])) return false;
			if (conds.TryGetValue(9, out v) && v == "1" && !File.Exists(PictureFile(profile[0]))) return false;
			return Matches(profile, conds);
		}

		private static bool Has(string text, string part) {
			return text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		private string PictureFile(string uirId) { return Path.Combine(fDir, "pictures", uirId + ".jpg"); }

		private string ContactsFile(string account) { return Path.Combine(fDir, "contacts", account + ".bin"); }

		// The picture as a JPEG no larger than width x height (0 x 0: as it is); empty if it is no image.
		private static byte[] Scaled(byte[] data, int width, int height) {
			try {
				using (Image src = Image.FromStream(new MemoryStream(data))) {
					double f = width <= 0 || height <= 0 ? 1 : Math.Min(1, Math.Min((double)width / src.Width, (double)height / src.Height));
					using (Bitmap dst = new Bitmap(src, Math.Max(1, (int)(src.Width * f)), Math.Max(1, (int)(src.Height * f)))) {
						MemoryStream m = new MemoryStream();
						dst.Save(m, ImageFormat.Jpeg);
						return m.ToArray();
					}
				}
			} catch (Exception) {
				return new byte[0];
			}
		}

		// [u8 9][i32 UIR ID][Str8 account][u8 n]{[u8 tag][Str16 value]}
		private void WriteContact(BinaryWriter w, string[] p, string status, bool online) {
			w.Write((byte)9);
			Wire.WriteInt(w, int.Parse(p[0]));
			Wire.WriteStr(w, p[1]);
			w.Write((byte)(PROFILE_TAGS.Length + 3));
			WriteField(w, 1, status ?? "0");
			WriteField(w, 3, online ? "1" : "0");
			for (int i = 0; i < PROFILE_TAGS.Length; i++) WriteField(w, PROFILE_TAGS[i], p[i + 2]);
			WriteField(w, 24, File.Exists(PictureFile(p[0])) ? "1" : "0");
		}

		private MemoryStream Contact(string[] p, string status, bool online) {
			MemoryStream m = new MemoryStream();
			WriteContact(new BinaryWriter(m), p, status, online);
			return m;
		}

		private static Dictionary<byte, string> ReadContact(BinaryReader r) {
			r.ReadByte();
			Wire.ReadInt(r);
			Wire.ReadStr(r);
			Dictionary<byte, string> fields = new Dictionary<byte, string>();
			for (int n = r.ReadByte(); n > 0; n--) fields[r.ReadByte()] = ReadStr16(r);
			return fields;
		}

		private static void WriteField(BinaryWriter w, byte tag, string value) {
			byte[] b = Encoding.UTF8.GetBytes(value ?? "");
			w.Write(tag);
			WriteShort(w, b.Length);
			w.Write(b);
		}

		private static string ReadStr16(BinaryReader r) {
			return Encoding.UTF8.GetString(r.ReadBytes(r.ReadByte() << 8 | r.ReadByte()));
		}

		private static void WriteShort(BinaryWriter w, int v) {
			w.Write(new byte[] { (byte)(v >> 8), (byte)v });
		}

		// Tabs and line breaks would break the table.
		private static string Clean(string s) {
			return s.Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ');
		}

		private static byte[] Body(byte action, MemoryStream m) {
			byte[] b = m.ToArray(), body = new byte[b.Length + 2];
			body[0] = action;
			Array.Copy(b, 0, body, 2, b.Length);
			return body;
		}
	}
}
