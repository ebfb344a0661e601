/*
 * Header that starts a native notification message: sender window, control ID and code.
 */
using System;
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native
{
	[StructLayout(LayoutKind.Sequential)]
	public struct NMHDR 
	{ 
		public IntPtr hwndFrom; 
		public int    idFrom;
		public int    code;
	};
}
