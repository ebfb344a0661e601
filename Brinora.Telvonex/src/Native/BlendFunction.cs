/*
 * Four-byte blend descriptor whose sequential layout keeps the byte order that native code
 * expects.
 */
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native
{
	[StructLayout(LayoutKind.Sequential)]
	public struct BlendFunction
	{
		public byte  BlendOp;
		public byte  BlendFlags;
		public byte  SourceConstantAlpha;
		public byte  AlphaFormat;
	}
}
