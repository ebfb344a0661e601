/*
 * Cellular bearer settings: speed, service and connection element, in native order.
 */
using System;
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native.Tapi
{
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct CELLBEARERINFO {
		public CELLDEVCONFIG_SPEED dwSpeed;
		public Int32  dwService;
		public Int32  dwConnectionElement;
	}
}
