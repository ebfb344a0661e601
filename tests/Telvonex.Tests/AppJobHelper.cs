// Support for AppJobTests: the app started by its own Program.Main on a UI thread (in the jobs' domain), the
// stand-in server in-process, and a runner for the jobs that end the process (a child Telvonex.exe).
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Stubs.Server;
using Microsoft.Win32;
using Xunit;

namespace Brinora.Telvonex.Tests
{
	public class AppFixture
	{
		private static AppFixture gInstance;
		public static AppFixture Instance
		{
			get { lock (typeof(AppFixture)) return gInstance ?? (gInstance = new AppFixture()); }
		}


		public const string Postfix = "@users.example";
		public readonly TelvonexServer Server;
		public readonly object StartOverlay;
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "telvonex-app-" + Guid.NewGuid().ToString("N"));

		private AppFixture()
		{
			// the side services use port 8080 fixed, so the server's HTTP part listens there
			Server = new TelvonexServer(0, 8080, Path.Combine(Dir, "server"));
			Server.Start();
			Server.Accounts.Add(new Account { Id = "bob" + Postfix, Password = "secret" });
			Server.Accounts.Add(new Account { Id = "dave" + Postfix, Password = "secret" });
			Server.Accounts.Add(new Account { Id = "erin" + Postfix, Password = "secret" });
			// the registry as the first start leaves it, plus the server address for the empty user ID; no screen saver
			// (ii -1), which would stop the screen's timer mid-run, as the jobs give the app no input
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\Telvonex", false);
			using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\Telvonex"))
				foreach (DictionaryEntry v in Values("", new byte[128], false, Server.TcpPort))
					k.SetValue((string)v.Key, "ii".Equals(v.Key) ? -1 : v.Value);
			// the app's phone is the tests' stand-in phone (one device folder for the run), with Pocket Outlook
			PocketOutlookJobTests.PhoneFiles();
			Thread ui = new Thread(() => Brinora.Telvonex.Main.Program.Main(new string[0]));
			ui.SetApartmentState(ApartmentState.STA);
			ui.IsBackground = true;
			ui.Start();
			Assert.True(Wait(() => Application.OpenForms.Count > 0 && Application.OpenForms[0].Visible, 30000));
			Assert.True(Wait(() => Ui(() => Overlay) != null));
			StartOverlay = Ui(() => Overlay);
		}

		// The settings values Setting reads as a set, and the per-user server.
		public static Hashtable Values(string user, byte[] passKey, bool verified, int port)
		{
			Hashtable h = new Hashtable();
			h["UserName"] = user; h["PassKey"] = passKey; h["AutoLogin"] = verified ? 1 : 0; h["v"] = verified ? 1 : 0;
			h["ns"] = 1; h["nv"] = 1; h["ii"] = 6; h["vip"] = 0; h["lang"] = "EN"; h["KillGprs"] = 1;
			h["ServerAddress"] = "127.0.0.1"; h["ServerPORT"] = port;
			return h;
		}

		public static T Ui<T>(Func<T> f)
		{
			return (T)SmartRenderer.INST.Invoke(f);
		}

		public static void Ui(Action a)
		{
			SmartRenderer.INST.Invoke(a);
		}

		public static bool Wait(Func<bool> cond, int ms = 20000)
		{
			for (int t = Environment.TickCount; Environment.TickCount - t < ms; Thread.Sleep(100))
				if (cond()) return true;
			return false;
		}

		public static object Overlay { get { return Get(SmartRenderer.INST, "TopOverlay"); } }
		public static object Canvas { get { return Get(SmartRenderer.INST, "TopCanvas"); } }
		// The text of the message box on top, else null; read in one call, as a box may close between two.
		public static string OverlayText { get { return Ui(() => Overlay is SmartMsgBox ? ((SmartMsgBox)Overlay).Text : null); } }

		public static string S(string key) { return Strings.Get(key); }

		// Waits for a message box showing the text of the key and returns it.
		public static SmartMsgBox Box(string key, int ms = 20000)
		{
			SmartMsgBox box = null;
			Wait(() => (box = Ui(() => Overlay) as SmartMsgBox) != null && box.Text == S(key), ms);
			Assert.Equal(S(key), box == null ? null : box.Text);
			return box;
		}

		public static void Press(SmartDialog dlg, string key)
		{
			foreach (SmartCommand c in (SmartCommand[])Get(dlg, "Commands"))
				if (c.Text == S(key)) Ui(() => dlg.CommandFired(c, new SmartCommandEventArgs()));
		}

		public static void CloseOverlays()
		{
			for (SmartOverlay o; (o = Ui(() => Overlay as SmartOverlay)) != null; ) Ui(() => o.Close());
		}

		// The message IDs of a component's requests (it is a packet handler) that wait for their answer.
		public static ArrayList Pending(object handler)
		{
			ArrayList ids = new ArrayList();
			foreach (string table in new[] { "fMsgBoxTable", "fReplyParamTable" })
			{
				Hashtable t = (Hashtable)Get(handler, table);
				lock (t.SyncRoot) ids.AddRange(t.Keys);
			}
			return ids;
		}

		public static object Get(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				FieldInfo f = t.GetField(name, F);
				if (f != null) return f.GetValue(o);
				PropertyInfo p = t.GetProperty(name, F);
				if (p != null) return p.GetValue(o, null);
			}
			throw new MissingMemberException(o.GetType().Name, name);
		}

		public static void SetText(object o, string field, string text)
		{
			Ui(() => ((Control)Get(Get(o, field), "NativeControl")).Text = text);
		}

		public static void Call(object o, string method)
		{
			Ui(() => o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, null));
		}

		public static void Fire(string cmd)
		{
			object handler = Get(MoApp.INST, "fSysMenuCmdHandler");
			Ui(() => ((ISmartCommandListener)handler).CommandFired((SmartCommand)Get(handler, cmd), new SmartCommandEventArgs()));
		}

		public bool IsOnlineAtServer(string user)
		{
			IDictionary online = (IDictionary)Get(Server, "fOnline");
			lock (online) return online.Contains(user + Postfix);
		}

		// A child Telvonex.exe with its own registry (HOME) holding a verified user who logs in at start.
		public Process StartChild(string user, string pwd, params string[] args)
		{
			string home = Path.Combine(Dir, "home-" + user), id = user + Postfix;
			string keyDir = Path.Combine(home, ".mono/registry/CurrentUser/software/telvonex");
			Hashtable values = Values(id, MoApp.INST.Communicator.GenPasskey(id, pwd), true, Server.TcpPort), server = new Hashtable();
			foreach (string k in new string[] { "ServerAddress", "ServerPORT" }) { server[k] = values[k]; values.Remove(k); }
			WriteKey(keyDir, values);
			WriteKey(Path.Combine(keyDir, id), server);
			string exe = typeof(MoApp).Assembly.Location;
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args));
			psi.WorkingDirectory = Path.GetDirectoryName(exe);
			psi.UseShellExecute = false;
			psi.EnvironmentVariables["HOME"] = home;
			return Process.Start(psi);
		}

		// A registry key as Mono keeps it: values.xml in the key's folder.
		private static void WriteKey(string dir, Hashtable values)
		{
			Directory.CreateDirectory(dir);
			StringBuilder xml = new StringBuilder("<values>\n");
			foreach (DictionaryEntry v in values)
				xml.AppendFormat("<value name=\"{0}\" type=\"{1}\">{2}</value>\n", v.Key,
					v.Value is int ? "int" : v.Value is string ? "string" : "bytearray",
					v.Value is byte[] ? Convert.ToBase64String((byte[])v.Value) : v.Value);
			File.WriteAllText(Path.Combine(dir, "values.xml"), xml.Append("</values>\n").ToString());
		}

		// Sends the window manager's close request (WM_DELETE_WINDOW) to the "Telvonex" windows of other
		// processes: those not made by this process's X connection (the one of its own form).
		public static void CloseOtherWindows()
		{
			const long CLIENT = ~0x1FFFFFL;
			long mine = Ui(() => SmartRenderer.INST.TopLevelControl.Handle).ToInt64() & CLIENT;
			IntPtr d = XOpenDisplay(null), root, parent, children;
			IntPtr protocols = XInternAtom(d, "WM_PROTOCOLS", false), delete = XInternAtom(d, "WM_DELETE_WINDOW", false);
			uint n;
			XQueryTree(d, XDefaultRootWindow(d), out root, out parent, out children, out n);
			for (int i = 0; i < n; i++)
			{
				IntPtr w = Marshal.ReadIntPtr(children, i * IntPtr.Size), name;
				if ((w.ToInt64() & CLIENT) == mine || XFetchName(d, w, out name) == 0)
					continue;
				if (Marshal.PtrToStringAnsi(name) == "Telvonex")
				{
					XClientMessageEvent e = new XClientMessageEvent { type = 33, display = d, window = w, message_type = protocols, format = 32, l0 = delete };
					XSendEvent(d, w, false, IntPtr.Zero, ref e);
				}
				XFree(name);
			}
			XFree(children);
			XFlush(d);
			XCloseDisplay(d);
		}

		[StructLayout(LayoutKind.Sequential)]
		struct XClientMessageEvent
		{
			public int type; public IntPtr serial; public bool send_event; public IntPtr display, window, message_type;
			public int format; public IntPtr l0, l1, l2, l3, l4;
		}

		[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string name);
		[DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr d);
		[DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr d, string name, bool onlyIfExists);
		[DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr d, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out uint n);
		[DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr d, IntPtr w, bool propagate, IntPtr mask, ref XClientMessageEvent e);
		[DllImport("libX11.so.6")] static extern int XFetchName(IntPtr d, IntPtr w, out IntPtr name);
		[DllImport("libX11.so.6")] static extern int XFree(IntPtr p);
		[DllImport("libX11.so.6")] static extern int XFlush(IntPtr d);
		[DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr d);
	}

	// The app's string table, as every StringResources of the app reads it.
	class Strings : AbstractStringResources
	{
		private static Strings gInst;
		public static string Get(string key) { return ((AbstractStringResources)(gInst ?? (gInst = new Strings()))).Get(key); }
		protected override void Initialize() { }
	}
}
