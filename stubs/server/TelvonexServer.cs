// Stand-in for the app's server: listeners, login, sessions and routing of packets to the services.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Brinora.Telvonex.Stubs.Server {
	public partial class TelvonexServer {
		private TcpListener fTcp;
		private int fTcpPort, fHttpPort;
		private readonly Dictionary<string, Session> fOnline = new Dictionary<string, Session>();
		private readonly List<TcpSession> fTcpSessions = new List<TcpSession>();

		public AccountStore Accounts { get; private set; }
		// MessageType → service; components add theirs here.
		public Dictionary<int, IService> Services { get; private set; }
		// Replaced only by test code; the default refuses every payment.
		public IBillingPolicy BillingPolicy { get; set; }
		// Raised when a logged-in session ends (logout, closed connection, kicked); may come more than once.
		public event Action<Session> SessionClosed;
		public int TcpPort { get { return fTcpPort; } }
		public int HttpPort { get { return fHttpPort; } }

		// Port 0 picks a free port; TcpPort and HttpPort give the real ones after Start().
		public TelvonexServer(int tcpPort, int httpPort, string dataDir) {
			fTcpPort = tcpPort;
			fHttpPort = httpPort;
			Accounts = new AccountStore(dataDir);
			BillingPolicy = new UnpaidBillingPolicy();
			Services = new Dictionary<int, IService>();
			Services[MessageType.BILLING] = new BillingService(this);
			Services[MessageType.RSS] = new RssService(this, dataDir);
			Services[MessageType.ORGANIZER] = Services[MessageType.MOBILE_DESKTOP] = Services[MessageType.DESKTOP_MOBILE] = new DesktopRelay(this);
			Services[MessageType.CHAT] = new ChatService(this, dataDir);
			Services[MessageType.MOCHAT] = new MoChatService(this, dataDir);
			Services[MessageType.FILE] = new FileService(this, dataDir);
			Services[MessageType.EMAIL] = new EmailService(this, dataDir, (FileService)Services[MessageType.FILE]);
			Services[MessageType.MOCALLBACK] = new MoCallbackService(this, dataDir);
		}

		public void Start() {
			fTcp = new TcpListener(IPAddress.Loopback, fTcpPort);
			fTcp.Start();
			fTcpPort = ((IPEndPoint)fTcp.LocalEndpoint).Port;
			StartHttp();
			StartThread(AcceptLoop);
		}

		public void Stop() {
			fTcp.Stop();
			StopHttp();
			lock (fTcpSessions) foreach (TcpSession s in fTcpSessions.ToArray()) s.Close();
		}

		private static void StartThread(ThreadStart start) {
			new Thread(start) { IsBackground = true }.Start();
		}

		private void AcceptLoop() {
			while (true) {
				TcpClient client;
				try { client = fTcp.AcceptTcpClient(); } catch (Exception) { return; }
				TcpSession s = new TcpSession(client);
				lock (fTcpSessions) fTcpSessions.Add(s);
				StartThread(() => {
					for (byte[] frame; (frame = s.ReadFrame()) != null; ) Receive(s, frame);
					Drop(s);
					lock (fTcpSessions) fTcpSessions.Remove(s);
				});
			}
		}

		// Handles one received packet of a session (TCP or WAP).
		internal void Receive(Session s, byte[] data) {
			Packet p;
			try { p = Packet.Parse(data); } catch (Exception) { return; }
			if (p.Type == MessageType.SYSTEM) {
				switch ((byte)p.Recipient) {
					case SysMsgType.LOGIN: Login(s, p.Payload); break;
					case SysMsgType.PINGPONG: s.Send(Packet.Sys(SysMsgType.PINGPONG, p.Payload)); break;
					case SysMsgType.LOGOUTNOTICE: Drop(s); break;
				}
				return;
			}
			if (s.User == null) return;
			IService service;
			if (!Services.TryGetValue(p.Type, out service)) {
				DeliveryFailed(s, p);
				return;
			}
			try {
				service.Handle(s, p);
			} catch (Exception e) {
				Console.WriteLine("Service " + p.Type + " failed: " + e.Message);
				DeliveryFailed(s, p);
			}
		}

		public void DeliveryFailed(Session s, Packet p) {
			byte[] payload = new byte[4 + p.Raw.Length];
			Array.Copy(p.Raw, 0, payload, 4, p.Raw.Length);
			s.Send(Packet.Sys(SysMsgType.ONDELIVERYFAILURE, payload));
		}

		// The 128-byte passkey: MD5(UTF-8 password) at 0, int 1 at 16, ASCII user ID at 24, zero-padded.
		private void Login(Session s, byte[] key) {
			Account a = null;
			if (key.Length == 128) {
				a = Accounts.Find(Encoding.ASCII.GetString(key, 24, 104).TrimEnd('\0'));
				byte[] md5 = a == null ? null : MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(a.Password));
				for (int i = 0; a != null && i < 16; i++) if (md5[i] != key[i]) a = null;
			}
			int result = a == null ? LoginResult.WRONG_USERNAME_PWD : a.Banned ? LoginResult.BANNED : LoginResult.SUCCEED;
			Console.WriteLine("LOGIN " + (a == null ? "?" : a.Id) + " -> " + result);
			if (result != LoginResult.SUCCEED) {
				s.Send(Packet.Sys(SysMsgType.LOGINRESULT, Wire.Ints(result)));
				s.Close();
				return;
			}
			if (key[23] == DEVICE_DESKTOP) {
				DesktopLogin(s, a);
				return;
			}
			Session old;
			lock (fOnline) {
				fOnline.TryGetValue(a.Id, out old);
				s.User = a.Id;
				fOnline[a.Id] = s;
			}
			if (old != null && old != s) {
				old.Send(Packet.Sys(SysMsgType.CLOSECONNECTION, Wire.Ints(1)));
				old.Close();
			}
			s.Send(Packet.Sys(SysMsgType.LOGINRESULT, Wire.Ints(result, a.Level, a.Flag, BillingPolicy.GetBalance(a), 0, 0)));
		}

		private void Drop(Session s) {
			s.Close();
			lock (fOnline) {
				Session cur;
				if (s.User != null && fOnline.TryGetValue(s.User, out cur) && cur == s) fOnline.Remove(s.User);
			}
			if (s.User != null && SessionClosed != null) SessionClosed(s);
		}

		// The session a user is logged in with, or null.
		public Session SessionOf(string user) {
			Session s;
			lock (fOnline) return user != null && fOnline.TryGetValue(user, out s) ? s : null;
		}
	}
}
