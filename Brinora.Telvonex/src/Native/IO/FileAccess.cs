/*
 * Access right bits, backed by uint and marked non-CLS because Read uses the top bit.
 */
using System;

namespace Brinora.Telvonex.Native.IO
{
	[CLSCompliant(false), Flags]
	public enum FileAccess : uint
	{
		Read    = 0x80000000,
		Write   = 0x40000000,
		Execute = 0x20000000,
		All     = 0x10000000
	}
}
