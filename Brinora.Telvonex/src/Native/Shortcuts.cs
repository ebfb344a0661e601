/*
 * Manages the app's shortcut in the Windows Mobile Startup folder, created through coredll's
 * SHCreateShortcut, so the app launches when the device starts. The folder paths are resolved
 * once, when the class is first used. Each method catches every exception and returns false, so
 * false means either that the shortcut is absent or that the step failed.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using System.IO;

using EnvironmentEx=Brinora.Telvonex.Native.EnvironmentEx;

namespace Brinora.Telvonex.Native
{
	public sealed class Shortcuts
	{
		private static readonly string ShortCutPath = Path.Combine(EnvironmentEx.GetFolderPath(EnvironmentEx.SpecialFolder.Personal), "Shortcuts");
		private static readonly string StartUpPath = EnvironmentEx.GetFolderPath(EnvironmentEx.SpecialFolder.Startup);
		private static readonly string StartMenuPath = EnvironmentEx.GetFolderPath(EnvironmentEx.SpecialFolder.StartMenu);


		[DllImport("coredll.dll", SetLastError=true)]
		static extern int SHGetShortcutTarget([In][MarshalAs(UnmanagedType.LPTStr)] string szShortcut, [Out] StringBuilder szTarget, [In] int cbMax);

		[DllImport("coredll.dll", SetLastError=true)]
		static extern bool SHCreateShortcut([In][MarshalAs(UnmanagedType.LPTStr)] string szShortcut, [In][MarshalAs(UnmanagedType.LPTStr)] string szTarget);


		public static bool AddTelvonexToStartup()
		{
			try
			{
				// The target wraps the executable path in quotes, which keeps a path containing
				// spaces intact, and passes -b as an argument to the started program.
				return SHCreateShortcut(Path.Combine(StartUpPath, "telvonex.lnk"), "\"" + Path.Combine(EnvironmentEx.ExecutingDir, "telvonex.exe") + "\" -b");
			}
			catch(Exception)
			{
				return false;
			}
		}

		public static bool IsTelvonexStartedOnStartup()
		{
			try
			{
				string[] links = Directory.GetFiles(StartUpPath, "*.lnk");
				foreach(string link in links)
				{
					if(link.EndsWith("telvonex.lnk"))
					{
						return true;
					}
				}
				return false;
			}
			catch(Exception)
			{
				return false;
			}
		}

		public static bool RemoveTelvonexFromStartup()
		{
			try
			{
				// Only the first matching shortcut is deleted; true means a file was removed.
				string[] links = Directory.GetFiles(StartUpPath, "*.lnk");
				foreach(string link in links)
				{
					if(link.EndsWith("telvonex.lnk"))
					{
						FileInfo info = new FileInfo(link);
						info.Delete();
						return true;
					}
				}
				return false;
			}
			catch(Exception)
			{
				return false;
			}
		}
	}
}
