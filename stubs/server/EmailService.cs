// Stand-in for the app's server: the EMAIL service. The outside mail servers can't be had, so plain stand-in
// mailboxes lie in <data>/mail/<address>/: account.txt ("password=", "type=" POP3|IMAP|SPOP3|SIMAP, "host=" lines),
// inbox/ and sent/ holding message files (*.eml, read and written with MimeKit). A user's mail accounts are kept
// in <data>/mail/users/<user ID>.txt. A message file dropped into the inbox of one of the user's accounts is
// announced to the connected user, who then fetches it (pushed with its body cut at the length the client asks);
// attachments of incoming mail go to the user's file store, folder ".mail".
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using MimeKit;

namespace Brinora.Telvonex.Stubs.Server {
	public class EmailService : IService {
		public const byte SEND_EMAIL = 1, GET_EMAIL_CONTENT = 3, DELETE_EMAIL = 4, GET_MY_ACCOUNTS = 5, UPDATE_ACCOUNT = 6,
			DELETE_ACCOUNT = 7, START_EMAIL_SERVICE = 8, END_EMAIL_SERVICE = 9, ON_PUSH_EMAIL = 101, ON_NEW_EMAIL = 104;
		public const byte STATUS_OK = 0, SERVER_NOT_REACHABLE = 1, LOGIN_FAIL = 2, CANT_DETECT = 4, ONLY_ONE_ACCOUNT = 5;
		public const byte SEND_SUCCESS = 0, SEND_ATTACHMENT_ERR = 1, SEND_UNKNOWN = 255;
		private const byte FIELD_TYPE = 1, FIELD_HOST = 2, FIELD_USER = 3, FIELD_PASSWORD = 4, FIELD_STATUS = 5;
		private static readonly string[] TYPES = { "", "POP3", "IMAP", "SPOP3", "SIMAP" };
		// payloads longer than this travel gzip'ed
		public const int GZIP_ABOVE = 1024;
		private readonly TelvonexServer fServer;
		private readonly FileService fFiles;
		private readonly string fRoot;
		// users whose mail service is started, and the mails announced to each
		private readonly Dictionary<string, HashSet<string>> fStarted = new Dictionary<string, HashSet<string>>();

		public class MailAccount {
			public string Address, Type = "POP3", Host = "", User = "", Password = "";
			public byte Status = STATUS_OK;
		}

		public EmailService(TelvonexServer server, string dataDir, FileService files) {
			fServer = server;
			fFiles = files;
			fRoot = Path.Combine(dataDir, "mail");
			Directory.CreateDirectory(Path.Combine(fRoot, "users"));
			server.SessionClosed += s => { lock (fStarted) fStarted.Remove(s.User); };
			new Thread(WatchInboxes) { IsBackground = true }.Start();
		}

		public void Handle(Session session, Packet packet) {
			BinaryReader r = new BinaryReader(new MemoryStream(packet.Payload));
			string user = session.User;
			byte action = r.ReadByte();
			switch (action) {
				case START_EMAIL_SERVICE:
					lock (fStarted) if (!fStarted.ContainsKey(user)) fStarted[user] = new HashSet<string>();
					goto case GET_MY_ACCOUNTS;
				case GET_MY_ACCOUNTS:
					session.Reply(packet, Build(action, w => { foreach (MailAccount a in Accounts(user)) WriteAccount(w, a); }));
					break;
				case UPDATE_ACCOUNT: {
					MailAccount a = ReadAccount(r, Accounts(user).FirstOrDefault(x => x.Address == PeekAddress(packet.Payload)));
					a.Status = Verify(user, a);
					if (a.Status == STATUS_OK) SaveAccounts(user, Accounts(user).Where(x => x.Address != a.Address).Concat(new[] { a }));
					session.Reply(packet, Build(action, w => WriteAccount(w, a)));
					break;
				}
				case DELETE_ACCOUNT: {
					string address = Wire.ReadStr(r);
					SaveAccounts(user, Accounts(user).Where(x => x.Address != address));
					break;
				}
				case ON_NEW_EMAIL: {
					int max = 100, chars = 5000;
					if (r.BaseStream.Length >= 9) { max = Wire.ReadInt(r); chars = Wire.ReadInt(r); }
					List<byte[]> mails = new List<byte[]>();
					lock (fStarted)
						foreach (string id in Unpushed(user).Take(max).ToArray()) {
							mails.Add(EmailRecord(user, id, chars));
							MarkPushed(user, id);
						}
					if (mails.Count > 0) session.Send(Packet.Build(MessageType.EMAIL, 0, "", Zipped(ON_PUSH_EMAIL, mails.SelectMany(m => m).ToArray())));
					break;
				}
				case GET_EMAIL_CONTENT: {
					string mailbox = Wire.ReadStr(r), id = Wire.ReadStr(r);
					if (MailFile(user, id) == null || !id.StartsWith(mailbox + "/")) {
						fServer.DeliveryFailed(session, packet);
						return;
					}
					MemoryStream m = new MemoryStream();
					BinaryWriter w = new BinaryWriter(m);
					Wire.WriteStr(w, mailbox);
					Wire.WriteStr(w, id);
					string body = Body(MimeMessage.Load(MailFile(user, id)));
					WriteBody(w, body, body.Length);
					session.Reply(packet, Zipped(action, m.ToArray()));
					break;
				}
				case SEND_EMAIL:
					session.Reply(packet, new byte[] { action, Send(user, r) });
					break;
				case DELETE_EMAIL: {
					string mailbox = Wire.ReadStr(r), id = Wire.ReadStr(r);
					string file = MailFile(user, id);
					if (file != null && id.StartsWith(mailbox + "/")) File.Delete(file);
					break;
				}
				case END_EMAIL_SERVICE:
					lock (fStarted) fStarted.Remove(user);
					break;
				default:
					fServer.DeliveryFailed(session, packet);
					break;
			}
		}

		// The status of an account being added or changed: checked against the stand-in mailbox of its address.
		private byte Verify(string user, MailAccount a) {
			string dir = Path.Combine(fRoot, a.Address);
			if (a.Address.IndexOfAny(new char[] { '/', '\\' }) >= 0 || !a.Address.Contains("@") || !File.Exists(Path.Combine(dir, "account.txt")))
				return a.Host == "" ? CANT_DETECT : SERVER_NOT_REACHABLE;
			Dictionary<string, string> box = File.ReadAllLines(Path.Combine(dir, "account.txt")).Where(l => l.Contains("="))
				.ToDictionary(l => l.Substring(0, l.IndexOf('=')).Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim());
			string type = box.ContainsKey("type") ? box["type"] : "POP3", host = box.ContainsKey("host") ? box["host"] : "";
			if (a.Host == "") {
				a.Host = host;
				a.Type = type;
			} else if (a.Host != host || a.Type != type)
				return SERVER_NOT_REACHABLE;
			if (a.User == "") a.User = a.Address;
			if (!box.ContainsKey("password") || box["password"] != a.Password || (a.User != a.Address && a.User != a.Address.Split('@')[0]))
				return LOGIN_FAIL;
			Account owner = fServer.Accounts.Find(user);
			if ((owner == null || owner.Level == UserLevel.NORMAL) && Accounts(user).Any(x => x.Address != a.Address))
				return ONLY_ONE_ACCOUNT;
			return STATUS_OK;
		}

		// Delivers a sent mail to the stand-in inboxes of its recipients and keeps it in the sender's sent folder.
		private byte Send(string user, BinaryReader r) {
			string mailbox = Wire.ReadStr(r), mailID = Wire.ReadStr(r), subject = ReadStr16(r);
			DateTimeOffset date = DateTimeOffset.FromUnixTimeSeconds(Wire.ReadInt(r));
			r.ReadByte();
			MimeMessage msg = new MimeMessage { Subject = subject, Date = date };
			msg.From.Add(ReadContact(r));
			MailboxAddress replyTo = ReadContact(r);
			if (replyTo.Address != "") msg.ReplyTo.Add(replyTo);
			foreach (InternetAddressList list in new[] { msg.To, msg.Cc, msg.Bcc })
				for (int n = r.ReadByte(); n > 0; n--) list.Add(ReadContact(r));
			BodyBuilder body = new BodyBuilder();
			for (int n = r.ReadByte(); n > 0; n--) {
				string fileID = Wire.ReadStr(r), name = ReadStr16(r);
				Wire.ReadInt(r);
				string path = fFiles.ReadablePath(user, fileID);
				if (path == null || !File.Exists(path)) return SEND_ATTACHMENT_ERR;
				body.Attachments.Add(name, File.ReadAllBytes(path));
			}
			Wire.ReadStr(r);
			Wire.ReadStr(r);
			Wire.ReadInt(r);
			Wire.ReadInt(r);
			body.TextBody = Encoding.UTF8.GetString(r.ReadBytes(Wire.ReadInt(r)));
			msg.Body = body.ToMessageBody();
			if (!Accounts(user).Any(a => a.Address == mailbox) || mailID.IndexOfAny(new char[] { '/', '\\' }) >= 0) return SEND_UNKNOWN;
			foreach (MailboxAddress to in msg.To.Mailboxes.Concat(msg.Cc.Mailboxes).Concat(msg.Bcc.Mailboxes))
				if (to.Address.IndexOfAny(new char[] { '/', '\\' }) < 0 && File.Exists(Path.Combine(fRoot, to.Address, "account.txt")))
					msg.WriteTo(Path.Combine(Folder(to.Address, "inbox"), DateTime.UtcNow.Ticks + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".eml"));
			msg.WriteTo(Path.Combine(Folder(mailbox, "sent"), mailID + ".eml"));
			return SEND_SUCCESS;
		}

		private string Folder(string address, string name) {
			string dir = Path.Combine(fRoot, address, name);
			Directory.CreateDirectory(dir);
			return dir;
		}

		// Announces new mail in the inboxes to the users whose mail service is started; they then ask for it.
		private void WatchInboxes() {
			while (true) {
				Thread.Sleep(500);
				KeyValuePair<string, HashSet<string>>[] started;
				lock (fStarted) started = fStarted.ToArray();
				foreach (KeyValuePair<string, HashSet<string>> u in started) {
					try {
						string[] fresh = Unpushed(u.Key).Where(id => !u.Value.Contains(id)).ToArray();
						Session s = fServer.SessionOf(u.Key);
						if (fresh.Length == 0 || s == null) continue;
						u.Value.UnionWith(fresh);
						byte[] payload = new byte[5];
						payload[0] = ON_NEW_EMAIL;
						Array.Copy(Wire.Ints(fresh.Length), 0, payload, 1, 4);
						s.Send(Packet.Build(MessageType.EMAIL, 0, "", payload));
					} catch (Exception e) {
						Console.WriteLine("Mail watch for " + u.Key + " failed: " + e.Message);
					}
				}
			}
		}

		// The IDs ("<address>/<file name>") of the inbox mails not yet pushed to the user, oldest first.
		private IEnumerable<string> Unpushed(string user) {
			HashSet<string> pushed = new HashSet<string>(ReadLines(PushedFile(user)));
			List<string> ids = new List<string>();
			foreach (MailAccount a in Accounts(user)) {
				string inbox = Path.Combine(fRoot, a.Address, "inbox");
				if (Directory.Exists(inbox))
					ids.AddRange(new DirectoryInfo(inbox).GetFiles("*.eml").OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name)
						.Select(f => a.Address + "/" + f.Name).Where(id => !pushed.Contains(id)));
			}
			return ids;
		}

		private void MarkPushed(string user, string id) {
			File.AppendAllText(PushedFile(user), id + "\n");
		}

		private string PushedFile(string user) {
			return Path.Combine(fRoot, "users", user + ".pushed");
		}

		// The message file of a mail ID in the inbox or sent folder of one of the user's accounts, or null.
		private string MailFile(string user, string id) {
			string[] parts = id.Split('/');
			if (parts.Length != 2 || parts[1].Contains("\\") || parts[1] == ".." || !Accounts(user).Any(a => a.Address == parts[0])) return null;
			foreach (string folder in new[] { "inbox", "sent" }) {
				string file = Path.Combine(fRoot, parts[0], folder, parts[1]);
				if (File.Exists(file)) return file;
			}
			return null;
		}

		// Email record, the body cut at chars characters; attachments are stored in the user's ".mail" folder.
		private byte[] EmailRecord(string user, string id, int chars) {
			MimeMessage msg = MimeMessage.Load(MailFile(user, id));
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			Wire.WriteStr(w, id.Split('/')[0]);
			Wire.WriteStr(w, id);
			WriteStr16(w, msg.Subject ?? "");
			Wire.WriteInt(w, (int)(msg.Date == DateTimeOffset.MinValue ? DateTimeOffset.UtcNow : msg.Date).ToUnixTimeSeconds());
			w.Write((byte)2);
			WriteContact(w, msg.From.Mailboxes.FirstOrDefault());
			WriteContact(w, msg.ReplyTo.Mailboxes.FirstOrDefault());
			foreach (InternetAddressList list in new[] { msg.To, msg.Cc, new InternetAddressList() }) {
				MailboxAddress[] boxes = list.Mailboxes.ToArray();
				w.Write((byte)boxes.Length);
				foreach (MailboxAddress b in boxes) WriteContact(w, b);
			}
			MimePart[] parts = msg.Attachments.OfType<MimePart>().ToArray();
			w.Write((byte)parts.Length);
			foreach (MimePart part in parts) {
				MemoryStream data = new MemoryStream();
				part.Content.DecodeTo(data);
				Wire.WriteStr(w, fFiles.Store(user, ".mail", part.FileName, data.ToArray()));
				WriteStr16(w, part.FileName ?? "attachment");
				Wire.WriteInt(w, (int)data.Length);
			}
			Wire.WriteStr(w, "");
			Wire.WriteStr(w, "");
			string body = Body(msg);
			WriteBody(w, body.Substring(0, Math.Min(chars, body.Length)), body.Length);
			return m.ToArray();
		}

		private static string Body(MimeMessage msg) {
			return (msg.TextBody ?? msg.HtmlBody ?? "").Replace("\r\n", "\n");
		}

		// EmailBody record: [i32 fullLeng][i32 offset 0][u32 content].
		private static void WriteBody(BinaryWriter w, string content, int fullLeng) {
			Wire.WriteInt(w, fullLeng);
			Wire.WriteInt(w, 0);
			byte[] b = Encoding.UTF8.GetBytes(content);
			Wire.WriteInt(w, b.Length);
			w.Write(b);
		}

		// [action][gz flag] and the rest, gzip'ed when longer than GZIP_ABOVE.
		public static byte[] Zipped(byte action, byte[] rest) {
			MemoryStream m = new MemoryStream();
			m.WriteByte(action);
			m.WriteByte(rest.Length > GZIP_ABOVE ? (byte)1 : (byte)0);
			if (rest.Length > GZIP_ABOVE)
				using (GZipStream gz = new GZipStream(m, CompressionMode.Compress, true)) gz.Write(rest, 0, rest.Length);
			else
				m.Write(rest, 0, rest.Length);
			return m.ToArray();
		}

		private static byte[] Build(byte action, Action<BinaryWriter> body) {
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			w.Write(action);
			body(w);
			return m.ToArray();
		}

		#region accounts

		public List<MailAccount> Accounts(string user) {
			return ReadLines(Path.Combine(fRoot, "users", user + ".txt")).Select(l => l.Split('\t')).Where(p => p.Length == 6)
				.Select(p => new MailAccount { Address = p[0], Type = p[1], Host = p[2], User = p[3], Password = p[4], Status = byte.Parse(p[5]) }).ToList();
		}

		private void SaveAccounts(string user, IEnumerable<MailAccount> accounts) {
			File.WriteAllLines(Path.Combine(fRoot, "users", user + ".txt"),
				accounts.Select(a => string.Join("\t", a.Address, a.Type, a.Host, a.User, a.Password, a.Status.ToString())).ToArray());
		}

		private static IEnumerable<string> ReadLines(string file) {
			return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
		}

		private static string PeekAddress(byte[] payload) {
			return Encoding.UTF8.GetString(payload, 2, payload[1]).Trim();
		}

		// EmailAccount record: [u8 address][byte n]{[byte field][value]}; fields not sent keep the stored values.
		private static MailAccount ReadAccount(BinaryReader r, MailAccount stored) {
			MailAccount a = new MailAccount { Address = Wire.ReadStr(r).Trim() };
			if (stored != null) { a.Type = stored.Type; a.Host = stored.Host; a.User = stored.User; a.Password = stored.Password; }
			for (int n = r.ReadByte(); n > 0; n--) {
				switch (r.ReadByte()) {
					case FIELD_TYPE: byte t = r.ReadByte(); a.Type = t < TYPES.Length ? TYPES[t] : ""; break;
					case FIELD_HOST: a.Host = Wire.ReadStr(r).Trim(); break;
					case FIELD_USER: a.User = Wire.ReadStr(r).Trim(); break;
					case FIELD_PASSWORD: a.Password = Wire.ReadStr(r); break;
					case FIELD_STATUS: r.ReadByte(); break;
				}
			}
			return a;
		}

		// All fields but the password.
		private static void WriteAccount(BinaryWriter w, MailAccount a) {
			Wire.WriteStr(w, a.Address);
			w.Write((byte)4);
			w.Write(FIELD_TYPE);
			w.Write((byte)Math.Max(1, Array.IndexOf(TYPES, a.Type)));
			w.Write(FIELD_HOST);
			Wire.WriteStr(w, a.Host);
			w.Write(FIELD_USER);
			Wire.WriteStr(w, a.User);
			w.Write(FIELD_STATUS);
			w.Write(a.Status);
		}

		#endregion

		private static MailboxAddress ReadContact(BinaryReader r) {
			string address = Wire.ReadStr(r), name = Wire.ReadStr(r);
			return new MailboxAddress(name == address ? "" : name, address);
		}

		private static void WriteContact(BinaryWriter w, MailboxAddress b) {
			Wire.WriteStr(w, b == null ? "" : b.Address);
			Wire.WriteStr(w, b == null ? "" : b.Name ?? "");
		}

		private static string ReadStr16(BinaryReader r) {
			byte[] n = r.ReadBytes(2);
			return Encoding.UTF8.GetString(r.ReadBytes((n[0] << 8) | n[1]));
		}

		private static void WriteStr16(BinaryWriter w, string s) {
			byte[] b = Encoding.UTF8.GetBytes(s);
			w.Write(new byte[] { (byte)(b.Length >> 8), (byte)b.Length });
			w.Write(b);
		}
	}
}
