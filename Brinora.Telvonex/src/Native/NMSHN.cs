/*
 * Notification codes and the native notification message they arrive in.
 */
using System;
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native
{
	/// <summary>
	/// Native Notification codes.
	/// </summary>
	enum SHNN
	{
		LINKSEL    = -1000,
		DISMISS    = -1001,
		SHOW       = -1002
	}

	/// <summary>
	/// Native Notification structure.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	struct NMSHN
	{
		/// <summary>
		/// The first three fields mirror NMHDR, so the same pointer can be read as either struct.
		/// </summary>
		public IntPtr hwndFrom; 
		public int    idFrom;
		public SHNN   code;

		public int    lParam;
		public int    dwReturn;

		public int    union1;
		public int    union2;
	};
}
