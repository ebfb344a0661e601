/*
 * Bitmap file header fields: type, total size, two reserved words and the offset to the pixel
 * data.
 */
using System;
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native
{
	[StructLayout (LayoutKind.Sequential, Pack = 2)]
	struct BITMAPFILEHEADER
	{
		public UInt16 bfType;
		public uint bfSize;
		public UInt16 bfReserved1;
		public UInt16 bfReserved2;
		public uint bfOffBits;
	}
}
