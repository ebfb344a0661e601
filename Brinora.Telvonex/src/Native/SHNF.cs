/*
 * Display option bits for a notification; bit 0x4 has no name here.
 */
using System;

namespace Brinora.Telvonex.Native
{
	/// <summary>
	/// Native Notification flags.
	/// </summary>
	[Flags]
	enum SHNF
	{
		STRAIGHTTOTRAY  = 0x1,
		CRITICAL        = 0x2,
		FORCEMESSAGE    = 0x8,
		DISPLAYON       = 0x10,
		SILENT          = 0x20
	}
}
