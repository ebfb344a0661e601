// Stand-in for the desktop agent (see DesktopAgent.cs): ORGANIZER answers from the mail folders DIR/Mail/Inbox and
// DIR/Mail/Sent Items. A mail is a text file (any name, e.g. hello.eml) of header lines, a blank line and the body:
//   From: Alice Smith <alice@example.com>        To: / Cc: addresses as written
//   Subject: Hello                               Date: 2026-12-01 10:00 (UTC)
//   Importance: High|Normal|Low                  Unread: 1|0 (marking rewrites it)
// Its attachments are the files in the folder beside it named like the mail plus ".files" (hello.eml.files).
// Requests: [FolderIndex][Action][byte n]{[tag][i16 len][value]}; a mail record is
// [u8 id][byte n]{[EmailFieldType][i16 len][value]} followed by the body [i32 full length][i32 offset][i32 len][UTF-8].
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Brinora.Telvonex.Stubs.Server {
	public partial class DesktopAgent {
		private const byte INBOX = 1, SENT_MAIL = 2;
		private const byte ERROR = 0, BROWSE = 1, RETRIEVE = 2, DELETE = 3, SEARCH = 4, MARK = 5, GET_ATTACHMENT = 6;
		private const byte TAG_COUNT = 1, TAG_OFFSET = 2, TAG_UNREAD = 3, TAG_ENTRYID = 5, TAG_KEYWORD = 6, TAG_START = 7,
			TAG_END = 8, TAG_BODY_OFFSET = 9, TAG_BODY_LENGTH = 10;
		private const string ATTACHMENTS = ".files";

		private class Mail {
			public string Path, Id, Body;
			public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			public string this[string h] { get { string v; return Headers.TryGetValue(h, out v) ? v : ""; } }
			public bool Unread { get { return this["Unread"] == "1"; } }
			public int Time {
				get {
					DateTime d;
					return DateTime.TryParse(this["Date"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d)
						? (int)(d - new DateTime(1970, 1, 1)).TotalSeconds : 0;
				}
			}
		}

		private void AnswerMail(byte[] request, BinaryWriter w) {
			byte folder = request[0], action = request.Length > 1 ? request[1] : ERROR;
			Dictionary<byte, byte[]> f = Fields(request);
			string root = Path.Combine(fDir, "Mail", folder == SENT_MAIL ? "Sent Items" : "Inbox");
			string entry = Text(f, TAG_ENTRYID);
			long head = w.BaseStream.Position;
			w.Write(folder);
			try {
				switch (action) {
					case BROWSE: {
						string dir = entry == "" ? root : Resolve(entry);
						List<Mail> all = Mails(dir, false);
						int count = int.Parse(Text(f, TAG_COUNT));
						string[] subs = Directory.GetDirectories(dir).Where(d => !d.EndsWith(ATTACHMENTS)).OrderBy(d => d).ToArray();
						w.Write(action);
						Wire.WriteStr(w, entry);
						Wire.WriteInt(w, all.Count);
						Wire.WriteInt(w, all.Count(m => m.Unread));
						WriteMails(w, count > 0 ? all.Take(count) : all);
						Wire.WriteInt(w, subs.Length);
						foreach (string sub in subs) {
							Wire.WriteStr(w, Uid(sub));
							Wire.WriteStr(w, Path.GetFileName(sub));
							Wire.WriteInt(w, Mails(sub, false).Count);
						}
						break;
					}
					case RETRIEVE: {
						Mail m = Read(Resolve(entry));
						int offset = Math.Min(Int(f, TAG_BODY_OFFSET), m.Body.Length);
						int length = Math.Min(Int(f, TAG_BODY_LENGTH), m.Body.Length - offset);
						w.Write(action);
						Wire.WriteStr(w, "");
						w.Write((byte)0);
						WriteMail(w, m, offset, m.Body.Substring(offset, length));
						break;
					}
					case DELETE: {
						string path = Resolve(entry);
						File.Delete(path);
						if (Directory.Exists(path + ATTACHMENTS)) Directory.Delete(path + ATTACHMENTS, true);
						w.Write(action);
						break;
					}
					case MARK: {
						Mail m = Read(Resolve(entry));
						m.Headers["Unread"] = Text(f, TAG_UNREAD);
						File.WriteAllText(m.Path, string.Concat(m.Headers.Select(h => h.Key + ": " + h.Value + "\n")) + "\n" + m.Body);
						w.Write(action);
						break;
					}
					case SEARCH: {
						string key = Text(f, TAG_KEYWORD);
						int start = Int(f, TAG_START), end = Int(f, TAG_END), offset = int.Parse(Text(f, TAG_OFFSET));
						List<Mail> hits = Mails(entry == "" ? root : Resolve(entry), true).Where(m =>
							(Text(f, TAG_UNREAD) != "1" || m.Unread) && m.Time >= start && m.Time <= end
							&& new[] { m["Subject"], m["From"], m["To"], m["Cc"], m.Body }.Any(t => t.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
						w.Write(action);
						Wire.WriteStr(w, entry);
						Wire.WriteInt(w, offset);
						Wire.WriteInt(w, hits.Count);
						WriteMails(w, hits.Skip(offset).Take(int.Parse(Text(f, TAG_COUNT))));
						break;
					}
					case GET_ATTACHMENT: {
						string[] files = Attachments(Resolve(entry));
						w.Write(action);
						Wire.WriteStr(w, "");
						Wire.WriteInt(w, files.Length);
						foreach (string file in files) {
							Wire.WriteStr(w, Uid(file));
							WriteShort(w, Encoding.UTF8.GetBytes(Path.GetFileName(file)));
							Wire.WriteInt(w, (int)new FileInfo(file).Length);
						}
						break;
					}
					default:
						w.Write(ERROR);
						break;
				}
			} catch (Exception e) {
				Console.WriteLine("ORGANIZER " + action + " failed: " + e.Message);
				w.BaseStream.SetLength(head + 1);
				w.BaseStream.Position = head + 1;
				w.Write(ERROR);
			}
		}

		// The request's fields after [FolderIndex][Action][count], read to the end (the count is not always theirs).
		private static Dictionary<byte, byte[]> Fields(byte[] request) {
			Dictionary<byte, byte[]> f = new Dictionary<byte, byte[]>();
			for (int pos = 3; pos + 3 <= request.Length; ) {
				byte tag = request[pos];
				int len = (request[pos + 1] << 8) | request[pos + 2];
				byte[] value = new byte[len];
				Array.Copy(request, pos + 3, value, 0, len);
				f[tag] = value;
				pos += 3 + len;
			}
			return f;
		}

		private static string Text(Dictionary<byte, byte[]> f, byte tag) {
			byte[] v;
			return f.TryGetValue(tag, out v) ? Encoding.UTF8.GetString(v) : "";
		}

		private static int Int(Dictionary<byte, byte[]> f, byte tag) {
			byte[] v;
			return f.TryGetValue(tag, out v) ? Wire.ReadInt(new BinaryReader(new MemoryStream(v))) : 0;
		}

		// The folder's mails, newest first; with the subfolders' when deep.
		private List<Mail> Mails(string dir, bool deep) {
			IEnumerable<string> files = Directory.GetFiles(dir);
			if (deep)
				files = files.Concat(Directory.GetDirectories(dir).Where(d => !d.EndsWith(ATTACHMENTS)).SelectMany(d => Mails(d, true).Select(m => m.Path)));
			return files.Select(Read).OrderByDescending(m => m.Time).ToList();
		}

		private Mail Read(string path) {
			Mail m = new Mail { Path = path, Id = Uid(path) };
			string[] lines = File.ReadAllText(path).Replace("\r\n", "\n").Split('\n');
			int i = 0;
			for (; i < lines.Length && lines[i] != ""; i++) {
				int colon = lines[i].IndexOf(':');
				if (colon > 0) m.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
			}
			m.Body = string.Join("\n", lines.Skip(i + 1));
			return m;
		}

		private static string[] Attachments(string mail) {
			return Directory.Exists(mail + ATTACHMENTS) ? Directory.GetFiles(mail + ATTACHMENTS).OrderBy(a => a).ToArray() : new string[0];
		}

		private void WriteMails(BinaryWriter w, IEnumerable<Mail> mails) {
			List<Mail> list = mails.ToList();
			Wire.WriteInt(w, list.Count);
			foreach (Mail m in list) WriteMail(w, m, 0, null);
		}

		// EmailFieldType: SUBJECT 1, SENDER_NAME 2, SENDER_EMAIL 3, TO 5, SIZE 6, UNREAD 7, IMPORTANCE 8, CC 9,
		// SENT_TIME 0x10, ATTACHMENTS 0x11. The body is empty in lists.
		private void WriteMail(BinaryWriter w, Mail m, int offset, string part) {
			string from = m["From"], name = from, addr = from;
			int lt = from.IndexOf('<');
			if (lt >= 0) {
				name = from.Substring(0, lt).Trim().Trim('"');
				addr = from.Substring(lt + 1).TrimEnd('>');
			}
			string importance = m["Importance"].ToLowerInvariant();
			Wire.WriteStr(w, m.Id);
			w.Write((byte)10);
			WriteField(w, 1, Encoding.UTF8.GetBytes(m["Subject"]));
			WriteField(w, 2, Encoding.UTF8.GetBytes(name));
			WriteField(w, 3, Encoding.UTF8.GetBytes(addr));
			WriteField(w, 5, Encoding.UTF8.GetBytes(m["To"]));
			WriteField(w, 9, Encoding.UTF8.GetBytes(m["Cc"]));
			WriteField(w, 6, Wire.Ints((int)new FileInfo(m.Path).Length));
			WriteField(w, 7, Encoding.UTF8.GetBytes(m.Unread ? "1" : "0"));
			WriteField(w, 8, new byte[] { (byte)(importance == "high" ? 2 : importance == "low" ? 0 : 1) });
			WriteField(w, 0x10, Wire.Ints(m.Time));
			WriteField(w, 0x11, Encoding.UTF8.GetBytes(string.Join(", ", Attachments(m.Path).Select(Path.GetFileName))));
			byte[] body = Encoding.UTF8.GetBytes(part ?? "");
			Wire.WriteInt(w, part == null ? 0 : m.Body.Length);
			Wire.WriteInt(w, offset);
			Wire.WriteInt(w, body.Length);
			w.Write(body);
		}

		private static void WriteField(BinaryWriter w, byte type, byte[] value) {
			w.Write(type);
			WriteShort(w, value);
		}

		// [i16 len][bytes]
		private static void WriteShort(BinaryWriter w, byte[] value) {
			w.Write(new byte[] { (byte)(value.Length >> 8), (byte)value.Length });
			w.Write(value);
		}
	}
}
