/*
 * Native notification descriptor carrying priority, flags, icon, sink window and text pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native
{
	/// <summary>
	/// Native Notification structure.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	struct SHNOTIFICATIONDATA
	{
		public int    cbStruct;
		public int    dwID;
		public SHNP   npPriority;
		public int    csDuration;
		public IntPtr hicon;
		public SHNF   grfFlags;
		public Guid   clsid;
		public IntPtr hwndSink;
		/// <summary>
		/// The HTML and title are raw pointers, so the caller must place those strings in native
		/// memory.
		/// </summary>
		public IntPtr pszHTML;
		public IntPtr pszTitle;
		public int    lParam;
	}
}
