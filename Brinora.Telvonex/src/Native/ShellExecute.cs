/*
 * Opens a file with the program the system associates with it, through the shell's ShellExecuteEx.
 */
using System;
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native
{
	public sealed class ShellExecute
	{
		private ShellExecute()
		{
		}

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool ShellExecuteEx([In, Out] ShellExecuteInfo info);

		/// <summary>
		/// False when nothing could be started; hwnd owns any error box the system shows.
		/// </summary>
		public static bool Execute(string file, WindowStyle style, string args, string verb, int hwnd)
		{
			ShellExecuteInfo info = new ShellExecuteInfo();
			info.hwnd = new IntPtr(hwnd);
			info.lpFile = Marshal.StringToHGlobalUni(file);
			info.lpParameters = Marshal.StringToHGlobalUni(args);
			info.lpVerb = Marshal.StringToHGlobalUni(verb);
			info.nShow = (int)style;
			try
			{
				return ShellExecuteEx(info);
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				Marshal.FreeHGlobal(info.lpFile);
				Marshal.FreeHGlobal(info.lpParameters);
				Marshal.FreeHGlobal(info.lpVerb);
			}
		}
	}
}
