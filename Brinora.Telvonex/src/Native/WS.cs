/*
 * Window style bits combined with OR; several members are composites or aliases of others.
 */
using System;

namespace Brinora.Telvonex.Native
{
	[Flags]
	public enum WS : int
	{
		BORDER              = 0x00800000,
		/// <summary>
		/// CAPTION is BORDER plus DLGFRAME: 0x00800000 | 0x00400000 = 0x00C00000, and OVERLAPPED
		/// and TILED share that value.
		/// </summary>
		CAPTION             = 0x00C00000,
		CHILD               = 0x40000000,
		CHILDWINDOW         = 0x40000000,
		CLIPSIBLINGS        = 0x04000000,
		DISABLED            = 0x08000000,
		DLGFRAME            = 0x00400000,
		GROUP               = 0x00020000,
		HSCROLL             = 0x00100000,
		ICONIC              = 0x00100001,
		MAXIMIZE            = 0x00100002,
		MAXIMIZEBOX         = 0x00010000,
		MINIMIZE            = 0x00020001,
		MINIMIZEBOX         = 0x00020000,
		OVERLAPPED          = 0x00C00000,
		OVERLAPPEDWINDOW    = 0x00C00000,
		/// <summary>
		/// unchecked is needed because 0x80000000 exceeds the int range; POPUPWINDOW is POPUP |
		/// BORDER | SYSMENU = 0x80880000.
		/// </summary>
		POPUP               = unchecked((int)0x80000000),
		POPUPWINDOW         = unchecked((int)0x80880000),
		SIZEBOX             = 0x00040000,
		SYSMENU             = 0x00080000,
		TABSTOP             = 0x00010000,
		THICKFRAME          = 0x00040000,
		TILED               = 0x00C00000,
		TILEDWINDOW         = 0x00C80000,
		VISIBLE             = 0x10000000,
		VSCROLL             = 0x00200000,
	}
}
