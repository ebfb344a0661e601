/*
 * Mouse button and modifier key state bits, combined with bitwise OR.
 */
using System;

namespace Brinora.Telvonex.Native
{
	[Flags]
	public enum MK
	{
		LBUTTON		= 1,
		RBUTTON		= 2,
		SHIFT		= 4,
		CONTROL		= 8,
		MBUTTON		= 16
	}
}
