// Stand-in for the app's server: the FILE service, each user's file store ("MoSpace") kept as real folders in
// <data>/mospace/<user ID>/. A file's ID is its path below <data>/mospace, with '/' between the parts.
// Another user's folder listed in <data>/mospace/shared.txt (one "owner ID<TAB>folder path" a line) appears to
// every other user as a disk of that owner's, read-only.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace Brinora.Telvonex.Stubs.Server {
	public class FileService : IService {
		public const byte OK = 0, INVALID_FILE = 1, NOT_FOUND = 2, DENIED = 3, FAILED = 4;
		private const string MOSPACE = "MoSpace";
		// the phone's screen, to which previews of images are scaled
		private const int SCREEN_WIDTH = 240, SCREEN_HEIGHT = 320;
		private static readonly string[] TEXT_EXTS = { ".txt", ".doc", ".ini", ".log", ".cpp", ".java", ".html", ".php", ".asp", ".jsp" };
		private readonly TelvonexServer fServer;
		private readonly string fRoot;

		public FileService(TelvonexServer server, string dataDir) {
			fServer = server;
			fRoot = Path.GetFullPath(Path.Combine(dataDir, "mospace"));
			Directory.CreateDirectory(fRoot);
		}

		public void Handle(Session session, Packet packet) {
			BinaryReader r = new BinaryReader(new MemoryStream(packet.Payload));
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			string user = session.User, command = Wire.ReadStr(r);
			Wire.WriteStr(w, command);
			switch (command) {
				case "ls -root":
					WriteDisk(w, MOSPACE, UserRoot(user), user);
					foreach (string[] share in Shares())
						if (share[0] != user && Directory.Exists(PathOf(share[0] + "/" + share[1])))
							WriteDisk(w, Path.GetFileName(share[1]), share[0] + "/" + share[1], share[0]);
					break;
				case "ls": {
					string dir = Readable(user, Wire.ReadStr(r));
					if (dir != null && Directory.Exists(PathOf(dir)))
						foreach (FileSystemInfo f in new DirectoryInfo(PathOf(dir)).GetFileSystemInfos().OrderBy(f => f.Name))
							WriteFile(w, dir + "/" + f.Name, f, dir, !IsOwn(user, dir));
					break;
				}
				case "get -c":
				case "getPartial": {
					string id = Readable(user, Wire.ReadStr(r));
					if (id == null || !File.Exists(PathOf(id))) {
						w.Write(NOT_FOUND);
						Wire.WriteInt(w, 0);
						break;
					}
					byte[] data = command == "get -c" ? Preview(PathOf(id)) : ReadPart(PathOf(id), Wire.ReadInt(r), Wire.ReadInt(r));
					w.Write(OK);
					Wire.WriteInt(w, data.Length);
					w.Write(data);
					break;
				}
				case "touch -createParentAtRoot": {
					string owner = Wire.ReadStr(r), parent = Wire.ReadStr(r), name = Path.GetFileName(Wire.ReadStr(r));
					if (owner != user || !IsName(parent) || !IsName(name)) {
						w.Write(owner != user ? DENIED : INVALID_FILE);
						Wire.WriteStr(w, "");
						break;
					}
					string dir = UserRoot(user) + "/" + parent;
					Directory.CreateDirectory(PathOf(dir));
					string id = dir + "/" + UniqueName(PathOf(dir), name);
					File.WriteAllBytes(PathOf(id), new byte[0]);
					w.Write(OK);
					Wire.WriteStr(w, id);
					break;
				}
				case "append": {
					string id = Wire.ReadStr(r);
					Wire.ReadStr(r); // "1" on the last chunk: the file is complete then, as it is after every chunk here
					byte[] chunk = r.ReadBytes(Wire.ReadInt(r));
					if (!IsOwn(user, id) || !File.Exists(PathOf(id))) {
						w.Write(IsOwn(user, id) ? NOT_FOUND : DENIED);
						break;
					}
					using (FileStream fs = new FileStream(PathOf(id), FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) fs.Write(chunk, 0, chunk.Length);
					w.Write(OK);
					break;
				}
				case "rm -rf": {
					string id = Wire.ReadStr(r);
					if (IsOwn(user, id) && id != UserRoot(user)) {
						if (Directory.Exists(PathOf(id))) Directory.Delete(PathOf(id), true);
						else if (File.Exists(PathOf(id))) File.Delete(PathOf(id));
					}
					return;
				}
				default:
					fServer.DeliveryFailed(session, packet);
					return;
			}
			session.Reply(packet, m.ToArray());
		}

		// The full path of a file ID that the user may read, or null.
		public string ReadablePath(string user, string id) {
			id = Readable(user, id);
			return id == null ? null : PathOf(id);
		}

		// Stores a file in the named folder at the user's root and returns its ID.
		public string Store(string user, string folder, string name, byte[] data) {
			string dir = UserRoot(user) + "/" + folder;
			Directory.CreateDirectory(PathOf(dir));
			string id = dir + "/" + UniqueName(PathOf(dir), IsName(name) ? name : "attachment");
			File.WriteAllBytes(PathOf(id), data);
			return id;
		}

		private string UserRoot(string user) {
			Directory.CreateDirectory(PathOf(user));
			return user;
		}

		private string PathOf(string id) {
			return Path.Combine(fRoot, id.Replace('/', Path.DirectorySeparatorChar));
		}

		private static bool IsName(string name) {
			return !string.IsNullOrEmpty(name) && name != "." && name != ".." && name.IndexOfAny(new char[] { '/', '\\' }) < 0;
		}

		private static bool IsValid(string id) {
			return !string.IsNullOrEmpty(id) && id.Split('/').All(IsName);
		}

		private static bool IsOwn(string user, string id) {
			return IsValid(id) && (id == user || id.StartsWith(user + "/"));
		}

		// The ID if the user owns it or it lies in another user's shared folder, else null.
		private string Readable(string user, string id) {
			if (IsOwn(user, id)) return id;
			if (!IsValid(id)) return null;
			foreach (string[] share in Shares()) {
				string top = share[0] + "/" + share[1];
				if (id == top || id.StartsWith(top + "/")) return id;
			}
			return null;
		}

		private IEnumerable<string[]> Shares() {
			string file = Path.Combine(fRoot, "shared.txt");
			if (!File.Exists(file)) return new string[0][];
			return File.ReadAllLines(file).Select(l => l.Split('\t')).Where(p => p.Length == 2 && IsValid(p[0] + "/" + p[1].Trim('/')))
				.Select(p => new string[] { p[0], p[1].Trim('/') });
		}

		// MoDisk record: [u8 name][u8 root folder ID][u8 owner ID][u8 owner name].
		private void WriteDisk(BinaryWriter w, string name, string rootID, string owner) {
			Wire.WriteStr(w, name);
			Wire.WriteStr(w, rootID);
			Wire.WriteStr(w, owner);
			Wire.WriteStr(w, owner.Split('@')[0]);
		}

		// MoFile record: [u8 fileID][byte flags 1=dir 2=shared 4=hidden][i32 lastModified][i32 size][u16 name][u8 parentFileID].
		private static void WriteFile(BinaryWriter w, string id, FileSystemInfo f, string parentID, bool shared) {
			Wire.WriteStr(w, id);
			w.Write((byte)((f is DirectoryInfo ? 1 : 0) | (shared ? 2 : 0) | (f.Name.StartsWith(".") ? 4 : 0)));
			Wire.WriteInt(w, (int)(f.LastWriteTimeUtc - new DateTime(1970, 1, 1)).TotalSeconds);
			Wire.WriteInt(w, f is FileInfo ? (int)((FileInfo)f).Length : 0);
			byte[] name = Encoding.UTF8.GetBytes(f.Name);
			w.Write(new byte[] { (byte)(name.Length >> 8), (byte)name.Length });
			w.Write(name);
			Wire.WriteStr(w, parentID);
		}

		private static byte[] ReadPart(string path, int offset, int length) {
			using (FileStream fs = File.OpenRead(path)) {
				if (offset < 0 || offset > fs.Length) return new byte[0];
				fs.Position = offset;
				byte[] b = new byte[Math.Max(0, Math.Min(length, fs.Length - offset))];
				fs.Read(b, 0, b.Length);
				return b;
			}
		}

		// Images as a JPEG no larger than the phone's screen, text files as UTF-8 text, other files as they are.
		private static byte[] Preview(string path) {
			string ext = Path.GetExtension(path).ToLowerInvariant();
			if (TEXT_EXTS.Contains(ext))
				return Encoding.UTF8.GetBytes(File.ReadAllText(path));
			try {
				using (Image img = Image.FromFile(path)) {
					double scale = Math.Min(1.0, Math.Min((double)SCREEN_WIDTH / img.Width, (double)SCREEN_HEIGHT / img.Height));
					using (Bitmap small = new Bitmap(img, Math.Max(1, (int)(img.Width * scale)), Math.Max(1, (int)(img.Height * scale)))) {
						MemoryStream m = new MemoryStream();
						small.Save(m, ImageFormat.Jpeg);
						return m.ToArray();
					}
				}
			} catch (Exception) {
				return File.ReadAllBytes(path);
			}
		}

		private static string UniqueName(string dir, string name) {
			string baseName = Path.GetFileNameWithoutExtension(name), ext = Path.GetExtension(name), cur = name;
			for (int i = 1; File.Exists(Path.Combine(dir, cur)) || Directory.Exists(Path.Combine(dir, cur)); i++)
				cur = baseName + " (" + i + ")" + ext;
			return cur;
		}
	}
}
