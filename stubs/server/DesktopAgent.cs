// Stand-in for the desktop agent that the user runs on the PC (the PC program that the app reaches through the server,
// with the PC's mail client and disks behind it). It connects to this server as the given user's desktop and answers
// ORGANIZER and FILE requests from folders on this machine:
//   DIR/Mail/Inbox, DIR/Mail/Sent Items   the mail folders, with subfolders: one message file a mail (DesktopMail)
//   DIR/Disks/<name>                      one folder a disk of the PC
// Mails and files are named by their path under DIR, with '/' separators.
//   TelvonexServer.exe --desktop USER PASSWORD DIR [PORT (4018)]
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Brinora.Telvonex.Stubs.Server {
	public partial class DesktopAgent {
		private readonly int fPort;
		private readonly string fUser, fPassword, fDir;
		// the connection, framed as the server's own sessions
		private TcpSession fSession;

		public DesktopAgent(int port, string user, string password, string dir) {
			fPort = port;
			fUser = user;
			fPassword = password;
			fDir = Path.GetFullPath(dir);
		}

		public static int Run(string[] args) {
			if (args.Length < 4) {
				Console.Error.WriteLine("Usage: TelvonexServer.exe --desktop USER PASSWORD DIR [PORT]");
				return 2;
			}
			new DesktopAgent(args.Length > 4 ? int.Parse(args[4]) : 4018, args[1], args[2], args[3]).Start();
			Console.WriteLine("Desktop of " + args[1] + " online, folders in " + args[3]);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		// Connects and logs in; throws when the server refuses the login.
		public void Start() {
			fSession = new TcpSession(new TcpClient("127.0.0.1", fPort));
			byte[] key = new byte[128];
			MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(fPassword)).CopyTo(key, 0);
			key[19] = 1;
			key[23] = TelvonexServer.DEVICE_DESKTOP;
			byte[] id = Encoding.ASCII.GetBytes(fUser);
			Array.Copy(id, 0, key, 24, Math.Min(id.Length, 104));
			fSession.Send(Packet.Sys(SysMsgType.LOGIN, key));
			Packet result = Packet.Parse(fSession.ReadFrame());
			if (result.Payload.Length < 4 || result.Payload[3] != LoginResult.SUCCEED) throw new IOException("login refused");
			new Thread(Answer) { IsBackground = true }.Start();
		}

		public void Stop() {
			fSession.Close();
		}

		private void Answer() {
			try {
				for (byte[] frame; (frame = fSession.ReadFrame()) != null; ) {
					Packet p = Packet.Parse(frame);
					byte[] body = p.Payload;
					int type = p.Type;
					if (type == MessageType.MOBILE_DESKTOP) {
						type = Wire.ReadInt(new BinaryReader(new MemoryStream(body)));
						body = Sub(body, 4);
					}
					MemoryStream m = new MemoryStream();
					BinaryWriter w = new BinaryWriter(m);
					Wire.WriteInt(w, type);
					if (type == MessageType.ORGANIZER) AnswerMail(body, w);
					else if (type == MessageType.FILE) AnswerFile(body, w);
					else continue;
					fSession.Send(Packet.Build(MessageType.DESKTOP_MOBILE, 0, p.MsgID, m.ToArray()));
				}
			} catch (Exception) {
			}
		}

		private static byte[] Sub(byte[] b, int from) {
			byte[] r = new byte[b.Length - from];
			Array.Copy(b, from, r, 0, r.Length);
			return r;
		}

		// A path under DIR named by the client; null outside it.
		private string Resolve(string uid) {
			string path = Path.GetFullPath(Path.Combine(fDir, uid ?? ""));
			return path == fDir || path.StartsWith(fDir + Path.DirectorySeparatorChar) ? path : null;
		}

		private string Uid(string path) {
			return path.Length <= fDir.Length ? "" : path.Substring(fDir.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
		}
	}
}
