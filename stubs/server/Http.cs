// Stand-in for the app's server: the HTTP side (register, server address, top-up) and the WAP tunnel on "/".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Brinora.Telvonex.Stubs.Server {
	public partial class TelvonexServer {
		private HttpListener fHttp;
		private readonly HashSet<string> fRegCookies = new HashSet<string>();
		private readonly Dictionary<string, WapSession> fWap = new Dictionary<string, WapSession>();

		private void StartHttp() {
			if (fHttpPort == 0) {
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				fHttpPort = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			fHttp = new HttpListener();
			fHttp.Prefixes.Add("http://127.0.0.1:" + fHttpPort + "/");
			fHttp.Start();
			StartThread(() => {
				while (true) {
					HttpListenerContext c;
					try { c = fHttp.GetContext(); } catch (Exception) { return; }
					StartThread(() => ServeHttp(c));
				}
			});
		}

		private void StopHttp() {
			fHttp.Close();
		}

		private void ServeHttp(HttpListenerContext c) {
			HttpListenerRequest req = c.Request;
			MemoryStream body = new MemoryStream();
			req.InputStream.CopyTo(body);
			string root = "http://127.0.0.1:" + fHttpPort;
			string text = null;
			byte[] resp = null;
			switch (req.HttpMethod + " " + req.Url.AbsolutePath) {
				case "GET /register": text = root + "/reg"; break;
				case "POST /reg": text = Register(req, Encoding.UTF8.GetString(body.ToArray()), c.Response); break;
				case "GET /getSvrAddr": text = root + "/svraddr"; break;
				case "POST /svraddr": text = Accounts.Find(req.QueryString["user"]) != null ? "server=127.0.0.1" : ""; break;
				case "GET /addcredit": text = root + "/credit"; break;
				case "POST /credit": text = Topup(req.QueryString["userid"], req.QueryString["pin"]).ToString(); break;
				case "POST /": resp = Wap(req.Headers["mrgkie"], body.ToArray(), c.Response); break;
				default: resp = FeedFile(req.Url.AbsolutePath); if (resp == null) { c.Response.StatusCode = 404; text = ""; } break;
			}
			if (resp == null) resp = Encoding.UTF8.GetBytes(text);
			try {
				c.Response.ContentLength64 = resp.Length;
				c.Response.OutputStream.Write(resp, 0, resp.Length);
				c.Response.Close();
			} catch (Exception) {
			}
		}

		// Body "P" without a cookie hands one out (header sc); a=reg&l=&e=&p=&ae= with header c registers.
		private string Register(HttpListenerRequest req, string body, HttpListenerResponse resp) {
			string cookie = req.Headers["c"];
			if (cookie == null) {
				cookie = Guid.NewGuid().ToString("N");
				lock (fRegCookies) fRegCookies.Add(cookie);
				resp.AddHeader("sc", cookie);
				return "";
			}
			lock (fRegCookies) if (!fRegCookies.Remove(cookie)) return "r=2\n";
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (string pair in body.Split('&')) {
				int eq = pair.IndexOf('=');
				if (eq > 0) form[pair.Substring(0, eq)] = pair.Substring(eq + 1);
			}
			string user, pwd, email;
			form.TryGetValue("e", out user);
			form.TryGetValue("p", out pwd);
			form.TryGetValue("ae", out email);
			Account a = new Account { Id = user ?? "", Password = pwd ?? "", Email = email ?? "" };
			if (!Accounts.Add(a)) return "r=1\n";
			Console.WriteLine("Registered " + a.Id);
			return "r=0\ne=" + a.Id + "\np=" + a.Password + "\n";
		}

		private int Topup(string userId, string pin) {
			Account a = Accounts.Find(userId);
			if (a == null) return TopupResult.FAILED_INVALID_USERNAME;
			int credit = BillingPolicy.Topup(a, pin);
			if (credit <= 0) return TopupResult.FAILED_INVALID_PIN;
			Accounts.Update(a.Id, x => x.Balance += credit);
			return TopupResult.SUCCESS;
		}

		// Frames in the body go to the cookie's session (a new one for an unknown cookie); the reply is its queue.
		private byte[] Wap(string cookie, byte[] body, HttpListenerResponse resp) {
			WapSession s;
			lock (fWap) {
				if (cookie == null || !fWap.TryGetValue(cookie, out s)) {
					s = new WapSession();
					fWap[s.Cookie] = s;
				}
			}
			resp.AddHeader("Set-mrgkie", s.Cookie);
			BinaryReader r = new BinaryReader(new MemoryStream(body));
			while (!s.Closed && r.BaseStream.Position + 4 <= body.Length) {
				int len = Wire.ReadInt(r);
				if (len <= 0) break;
				Receive(s, r.ReadBytes(len));
			}
			if (s.Closed) lock (fWap) fWap.Remove(s.Cookie);
			return s.Drain();
		}
	}
}
