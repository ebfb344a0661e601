/*
 * Native window message record, with the point stored as two ints, pt_x and pt_y.
 */
using System;
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native
{
	[StructLayout(LayoutKind.Sequential)]
	struct WinMsg
	{
		public IntPtr hwnd;
		public int  message;
		public IntPtr wParam;
		public IntPtr lParam;
		public int  time;
		public int  pt_x;
		public int  pt_y;
	};
}
