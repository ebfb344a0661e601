/*
 * Native rectangle given by its four edge coordinates, with fields in native order.
 */
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native
{
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT 
	{ 
		public int left; 
		public int top;
		public int right; 
		public int bottom;
	}
}
