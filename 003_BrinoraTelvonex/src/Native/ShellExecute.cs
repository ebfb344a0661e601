/*
 * Opens a file with the program the system associates with it.
 */
using System;
using System.Diagnostics;

namespace Brinora.Telvonex.Native
{
	public sealed class ShellExecute
	{
		private ShellExecute()
		{
		}

		/// <summary>
		/// False when nothing could be started; hwnd owns any error box the system shows.
		/// </summary>
		public static bool Execute(string file, WindowStyle style, string args, string verb, int hwnd)
		{
			ProcessStartInfo info = new ProcessStartInfo(file, args);
			info.UseShellExecute = true;
			info.Verb = verb;
			info.ErrorDialogParentHandle = new IntPtr(hwnd);
			switch (style)
			{
				case WindowStyle.Hidden:
					info.WindowStyle = ProcessWindowStyle.Hidden;
					break;
				case WindowStyle.Minimized:
					info.WindowStyle = ProcessWindowStyle.Minimized;
					break;
				case WindowStyle.Maximized:
					info.WindowStyle = ProcessWindowStyle.Maximized;
					break;
			}
			try
			{
				Process.Start(info);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
