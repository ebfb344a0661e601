/*
 * What kind of phone the app runs on (Pocket PC or Smartphone, OS version, whether the screen
 * can rotate), the app's folder and the phone's special folders.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Brinora.Telvonex.Native
{
	public sealed class EnvironmentEx
	{
		/// <summary>
		/// CSIDL values of the phone's folders.
		/// </summary>
		public enum SpecialFolder
		{
			Personal = 5,
			Startup = 7,
			StartMenu = 11
		}

		private const uint SPI_GETPLATFORMTYPE = 257;
		private const int CDS_TEST = 2;
		private const int DM_DISPLAYQUERYORIENTATION = 0x01000000;
		private const int DEVMODE_SIZE = 192, DM_SIZE_OFS = 68, DM_FIELDS_OFS = 72, DM_ORIENTATION_OFS = 188;

		private static string fPlatformType;

		[DllImport("coredll.dll", CharSet = CharSet.Unicode)]
		private static extern int SystemParametersInfo(uint action, uint size, StringBuilder buf, uint winIni);

		[DllImport("coredll.dll", CharSet = CharSet.Unicode)]
		private static extern int ChangeDisplaySettingsEx(string deviceName, byte[] devMode, IntPtr hwnd, int flags, IntPtr param);

		[DllImport("coredll.dll", CharSet = CharSet.Unicode)]
		private static extern int SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder path, int csidl, int create);

		private EnvironmentEx()
		{
		}

		private static string PlatformType
		{
			get
			{
				if (fPlatformType == null)
				{
					StringBuilder buf = new StringBuilder(64);
					SystemParametersInfo(SPI_GETPLATFORMTYPE, (uint)(buf.Capacity * 2), buf, 0);
					fPlatformType = buf.ToString();
				}
				return fPlatformType;
			}
		}

		public static bool IsPPC
		{
			get { return PlatformType == "PocketPC"; }
		}

		public static bool IsSmartPhone
		{
			get { return PlatformType == "SmartPhone"; }
		}

		public static OperatingSystem OSVersion
		{
			get { return Environment.OSVersion; }
		}

		/// <summary>
		/// Windows Mobile 5 runs on Windows CE 5.1.
		/// </summary>
		public static bool IsWM5OrLater
		{
			get { return OSVersion.Version >= new Version(5, 1); }
		}

		/// <summary>
		/// True when the display reports any orientation besides the upright one.
		/// </summary>
		public static bool IsOrientationChangable
		{
			get
			{
				byte[] devMode = new byte[DEVMODE_SIZE];
				BitConverter.GetBytes((short)DEVMODE_SIZE).CopyTo(devMode, DM_SIZE_OFS);
				BitConverter.GetBytes(DM_DISPLAYQUERYORIENTATION).CopyTo(devMode, DM_FIELDS_OFS);
				return ChangeDisplaySettingsEx(null, devMode, IntPtr.Zero, CDS_TEST, IntPtr.Zero) == 0
					&& BitConverter.ToInt32(devMode, DM_ORIENTATION_OFS) != 0;
			}
		}

		public static string ExecutingDir
		{
			get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
		}

		/// <summary>
		/// Runs in static initializers, so it never throws: without an answer from the phone it
		/// gives the runtime's folder of the same kind, possibly "".
		/// </summary>
		public static string GetFolderPath(SpecialFolder folder)
		{
			try
			{
				StringBuilder path = new StringBuilder(260);
				if (SHGetSpecialFolderPath(IntPtr.Zero, path, (int)folder, 0) != 0)
					return path.ToString();
			}
			catch (Exception)
			{
			}
			return Environment.GetFolderPath((Environment.SpecialFolder)folder);
		}
	}
}
