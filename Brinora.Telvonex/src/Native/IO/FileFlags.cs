/*
 * File behaviour bits in the high word, backed by uint and marked non-CLS since WriteThrough uses
 * bit 31.
 */
using System;

namespace Brinora.Telvonex.Native.IO
{
	[CLSCompliant(false)]
	public enum FileFlags : uint
	{
		WriteThrough    = 0x80000000,
		Overlapped      = 0x40000000,
		RandomAccess    = 0x10000000,
		SequentialScan  = 0x08000000,
		DeleteOnClose   = 0x04000000
	}
}
