/*
 * Declares the coredll message-loop and window-text functions, plus the Win32 MSG and
 * COPYDATASTRUCT layouts used to exchange messages with windows. The private constructor keeps the
 * class a static holder.
 */
using System;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.WindowsCE
{
	internal class NativeMethods
	{
		internal struct COPYDATASTRUCT 
		{
			public int dwData;
			public int cbData;
			public IntPtr lpData;
		}

		internal struct MSG 
		{
			public IntPtr hwnd;
			public int message;
			public int wParam;
			public int lParam;
			public int time;
			public int ptx;
			public int pty;
		}

		// Windows Messages
		internal const int WM_COPYDATA = 74;
		/// <summary>
		/// These two values lie in the WM_APP range (0x8000 and up), so they are
		/// application-defined and do not clash with system messages.
		/// </summary>
		internal const int WM_CREATEMESSAGEWINDOW = 32770;
		internal const int WM_FIREMESSAGEEVENT = 32769;
		internal const int WM_GETTEXT = 13;
		internal const int WM_QUIT = 18;

		/// <summary>
		/// GetMessage returns false once WM_QUIT is retrieved, which ends a loop that pumps with
		/// GetMessage and DispatchMessage.
		/// </summary>
		[DllImport("coredll.dll", SetLastError=true, EntryPoint="GetMessage")]
		internal static extern bool GetMessage(out MSG lpMsg,IntPtr hWnd,int wMsgFilterMin,int wMsgFilterMax);
		[DllImport("coredll.dll", SetLastError=true, EntryPoint="DispatchMessage")]
		internal static extern int DispatchMessage(ref MSG lpmsg);
		[DllImport("coredll.dll", SetLastError=true, EntryPoint="GetWindowText")]
		internal static extern int GetWindowText(IntPtr hWnd,byte[] lpString,int nMaxCount);
		[DllImport("coredll.dll", SetLastError=true, EntryPoint="SetWindowText")]
		internal static extern int SetWindowText(IntPtr hWnd, string lpString);

		private NativeMethods()
		{
		}
	}
}
