/*
 * Native width and height pair in sequential layout.
 */
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native
{
	[StructLayout(LayoutKind.Sequential)]
	public struct SIZE
	{
		public int width;
		public int height;
	}
}
