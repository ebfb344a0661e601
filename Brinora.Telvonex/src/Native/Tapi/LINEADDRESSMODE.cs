/*
 * Address mode bits: by address ID or by dialable address.
 */
using System;

namespace Brinora.Telvonex.Native.Tapi
{
	[Flags]
	public enum LINEADDRESSMODE : int {
		ADDRESSID       = 0x00000001,
		DIALABLEADDR    = 0x00000002
	}
}
