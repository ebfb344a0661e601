// Stand-in for the desktop agent (see DesktopAgent.cs): FILE answers from the PC's disks, the folders in DIR/Disks, and
// for mail attachments. A request is [u8 command] and its arguments (string u8, int i32, file as its UID u8); the
// answer is [u8 command] and: ls -root {[u8 disk name][u8 root UID]}, ls {[u8 UID][byte flags 1=dir 4=hidden]
// [i32 modified][i32 size][u16 name][u8 parent UID]}, get -c and getPartial [byte status 0 OK 2 NOT_FOUND][i32 len][bytes].
using System;
using System.IO;
using System.Text;

namespace Brinora.Telvonex.Stubs.Server {
	public partial class DesktopAgent {
		private const byte FILE_OK = 0, FILE_NOT_FOUND = 2;

		private void AnswerFile(byte[] request, BinaryWriter w) {
			BinaryReader r = new BinaryReader(new MemoryStream(request));
			string command = Wire.ReadStr(r);
			Wire.WriteStr(w, command);
			switch (command) {
				case "ls -root":
					string disks = Path.Combine(fDir, "Disks");
					foreach (string disk in Directory.Exists(disks) ? Directory.GetDirectories(disks) : new string[0]) {
						Wire.WriteStr(w, Path.GetFileName(disk));
						Wire.WriteStr(w, Uid(disk));
					}
					break;
				case "ls":
					string dir = Resolve(Wire.ReadStr(r));
					if (dir == null || !Directory.Exists(dir)) break;
					foreach (FileSystemInfo f in new DirectoryInfo(dir).GetFileSystemInfos()) {
						bool isDir = f is DirectoryInfo;
						Wire.WriteStr(w, Uid(f.FullName));
						w.Write((byte)((isDir ? 1 : 0) | (f.Name.StartsWith(".") ? 4 : 0)));
						Wire.WriteInt(w, (int)(f.LastWriteTimeUtc - new DateTime(1970, 1, 1)).TotalSeconds);
						Wire.WriteInt(w, isDir ? 0 : (int)((FileInfo)f).Length);
						WriteShort(w, Encoding.UTF8.GetBytes(f.Name));
						Wire.WriteStr(w, Uid(dir));
					}
					break;
				case "get -c":
				case "getPartial":
					string file = Resolve(Wire.ReadStr(r));
					if (file == null || !File.Exists(file)) {
						w.Write(FILE_NOT_FOUND);
						Wire.WriteInt(w, 0);
						break;
					}
					byte[] data = File.ReadAllBytes(file);
					int offset = 0, length = data.Length;
					if (command == "getPartial") {
						offset = Math.Min(Wire.ReadInt(r), data.Length);
						length = Math.Min(Wire.ReadInt(r), data.Length - offset);
					}
					w.Write(FILE_OK);
					Wire.WriteInt(w, length);
					w.Write(data, offset, length);
					break;
			}
		}
	}
}
