// InTheHand's jobs on the stand-in phone (stubs/device): late-bound COM, marshalling, GUIDs, the entry
// assembly, system sounds and starting a program, called as the example and InTheHand.WindowsMobile.PocketOutlook call them.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using InTheHand;
using InTheHand.Configuration;
using InTheHand.Media;
using InTheHand.Reflection;
using InTheHand.Runtime.InteropServices;
using Xunit;
using VarEnum = InTheHand.Runtime.InteropServices.VarEnum;

namespace Brinora.Telvonex.Tests
{
	public class InTheHandJobTests
	{
		// The phone's folder for this test class, set before the stand-in's first call.
		internal static readonly string DeviceDir = PhoneDir();

		internal static string PhoneDir()
		{
			string dir = Environment.GetEnvironmentVariable("DEVICE_DIR");
			if (string.IsNullOrEmpty(dir) || !dir.Contains("telvonex-phone-"))
			{
				dir = Path.Combine(Path.GetTempPath(), "telvonex-phone-" + Guid.NewGuid().ToString("N"));
				Environment.SetEnvironmentVariable("DEVICE_DIR", dir);
			}
			Directory.CreateDirectory(dir);
			return dir;
		}

		internal static string LogLines()
		{
			string log = Path.Combine(DeviceDir, "log.txt");
			return File.Exists(log) ? File.ReadAllText(log) : "";
		}

		// The Pocket Outlook application object, called late-bound as InTheHand.WindowsMobile.PocketOutlook's wrappers do.
		private class OutlookApp : ComObject
		{
			public OutlookApp() : base(new Guid("05058F23-20BE-11d2-8F18-0000F87A4335")) { }

			public void Logon() { Invoke(28, new object[] { IntPtr.Zero }); }

			public IntPtr DefaultFolder(int type)
			{
				GCHandle h = GCHandleHelper.Alloc(IntPtr.Zero);
				try
				{
					Invoke(40, new object[] { type, h });
					return (IntPtr)h.Target;
				}
				finally { h.Free(); }
			}

			public class Folder : ComObject
			{
				public int DefaultItemType { get { return (int)PropertyGet(32, VarEnum.VT_I4); } }
			}
		}

		[Fact]
		public void LateBoundComCallsReachTheObjectByVTableOffset()
		{
			using (OutlookApp app = new OutlookApp())
			{
				app.Logon();
				IntPtr pFolder = app.DefaultFolder(13);
				Guid iidTask = new Guid("37C78CE0-202C-11d2-8F18-0000F87A4335");
				IntPtr none;
				Assert.Equal(unchecked((int)0x80004002), Marshal2.QueryInterface(pFolder, ref iidTask, out none));
				Assert.Equal(IntPtr.Zero, none);
				Assert.Equal(2, Marshal2.AddRef(pFolder));
				Assert.Equal(1, Marshal2.Release(pFolder));
				using (OutlookApp.Folder folder = (OutlookApp.Folder)Marshal2.GetTypedObjectForIUnknown(pFolder, typeof(OutlookApp.Folder)))
					Assert.Equal(3, folder.DefaultItemType);
			}
		}

		[Fact]
		public void VariantsCarryEachTypeThroughNativeMemory()
		{
			object[] values = { "héllo", 42, 2.5, new DateTime(2007, 3, 4, 5, 6, 0), 12.5m, true, new byte[] { 1, 2, 3 } };
			IntPtr v = Marshal2.AllocHGlobal(16);
			try
			{
				foreach (object value in values)
				{
					Marshal.WriteInt16(v, 0, 0);
					Marshal2.GetNativeVariantForObject(value, v);
					Assert.Equal(value, Marshal2.GetObjectForNativeVariant(v));
				}
				IntPtr bstr = Marshal2.StringToBSTR("abc");
				Assert.Equal(6, Marshal.ReadInt32(bstr, -4));
				Assert.Equal("abc", Marshal2.PtrToStringBSTR(bstr));
				Marshal2.FreeBSTR(bstr);
			}
			finally { Marshal2.FreeHGlobal(v); }
		}

		[Fact]
		public void FailureHResultsMapToExceptionsAndAbortIsSwallowed()
		{
			Assert.Throws<InvalidCastException>(() => Marshal2.ThrowExceptionForHR(unchecked((int)0x80004002)));
			Assert.Throws<TypeLoadException>(() => Marshal2.ThrowExceptionForHR(unchecked((int)0x80040154)));
			Assert.Throws<InTheHand.Runtime.InteropServices.COMException>(() => Marshal2.ThrowExceptionForHR(unchecked((int)0x80001234)));
			Marshal2.ThrowExceptionForHR(unchecked((int)0x80004004));
			Marshal2.ThrowExceptionForHR(1);
		}

		[Fact]
		public void NewGuidIsRandomVersion4()
		{
			Guid a = Guid2.NewGuid(), b = Guid2.NewGuid();
			Assert.NotEqual(a, b);
			Assert.Equal('4', a.ToString()[14]);
		}

		[Fact]
		public void EntryAssemblyIsTheRunningProgramAndItsConfigGivesTheAppSettings()
		{
			string[] args = File.ReadAllText("/proc/self/cmdline").Split('\0');
			string program = Array.Find(args, a => a.EndsWith(".exe"));
			Assert.Equal(Path.GetFullPath(program), Assembly2.GetEntryAssembly().Location);
			XmlDocument config = new XmlDocument();
			config.Load(program + ".config");
			XmlNodeList settings = config.SelectNodes("/configuration/appSettings/add");
			Assert.NotEmpty(settings);
			foreach (XmlElement setting in settings)
				Assert.Equal(setting.GetAttribute("value"), ConfigurationManager.AppSettings[setting.GetAttribute("key")]);
		}

		[Fact]
		public void SystemSoundsBeepWithTheirTypes()
		{
			SystemSounds.Asterisk.Play();
			SystemSounds.Hand.Play();
			Assert.Contains("MessageBeep\t64\nMessageBeep\t16\n", LogLines());
		}

		[Fact]
		public void StartAndEndAProgramOfThePhone()
		{
			string windows = Path.Combine(DeviceDir, "Windows");
			Directory.CreateDirectory(windows);
			string script = Path.Combine(windows, "wait.sh"), started = Path.Combine(windows, "started");
			File.WriteAllText(script, "#!/bin/sh\necho $$ \"$@\" > \"$(dirname \"$0\")/started\"\nexec sleep 60\n");
			System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
			InTheHand.Diagnostics.Process process = InTheHand.Diagnostics.Process.Start(@"\Windows\wait.sh", "a b");
			for (int i = 0; i < 50 && !File.Exists(started); i++) System.Threading.Thread.Sleep(100);
			string[] line = File.ReadAllText(started).Split(' ');
			Assert.Equal("a b\n", line[1] + " " + line[2]);
			Assert.Contains("ShellExecuteEx\t\\Windows\\wait.sh\n  arguments\ta b\n", LogLines());
			process.Kill();
			process.Close();
			Assert.False(File.Exists("/proc/" + line[0] + "/stat") && File.ReadAllText("/proc/" + line[0] + "/stat").Split(' ')[2] != "Z");
		}
	}
}
