/*
 * Bit flags describing a wireless key and its configuration; each is a single bit, combined with
 * OR.
 */
using System;

namespace Brinora.Telvonex.Native.Net
{
	[Flags]
	public enum WZCCTL
	{
		WZCCTL_WEPK_PRESENT			= 0x00000001,
		WZCCTL_WEPK_XFORMAT			= 0x00000002,
		WZCCTL_VOLATILE				= 0x00000004,
		WZCCTL_POLICY				= 0x00000008,
		WZCCTL_ONEX_ENABLED			= 0x00000010,
		WZCCTL_WEPK_40BLEN			= 0x00008000,
	}
}
