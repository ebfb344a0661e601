/*
 * Data compression settings: direction, whether it is required, dictionary entries and maximum
 * string length.
 */
using System;
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native.Tapi
{
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct CELLDATACOMPINFO {
		public Int32 dwDirection;
		public Int32 dwRequired;
		public Int32 dwMaxDictEntries;
		public Int32 dwMaxStringLength;
	}
}
