/*
 * Data call speed codes numbered 0 to 35; each name gives the bit rate and modem standard, so
 * SPEED_9600_V32 = 15 means 9600 bits per second over V.32.
 */
using System;

namespace Brinora.Telvonex.Native.Tapi
{
	// Flags for dwSpeed field of the CELLBEARERINFO structure
	public enum CELLDEVCONFIG_SPEED : int {
		/// <summary>
		/// UNKNOWN and AUTO take 0 and 1; the real speeds start at 2 and are grouped by rising bit
		/// rate.
		/// </summary>
		SPEED_UNKNOWN  = 0,
		SPEED_AUTO     = 1,
		SPEED_300_V21  = 2,
		SPEED_300_V110 = 3,
		SPEED_1200_V22 = 4,
		SPEED_1200_75_V23  = 5,
		SPEED_1200_V110    = 6,
		SPEED_1200_V120    = 7,
		SPEED_2400_V22BIS  = 8,
		SPEED_2400_V26TER  = 9,
		SPEED_2400_V110    = 10,
		SPEED_2400_V120    = 11,
		SPEED_4800_V32 = 12,
		SPEED_4800_V110    = 13,
		SPEED_4800_V120    = 14,
		SPEED_9600_V32 = 15,
		SPEED_9600_V34 = 16,
		SPEED_9600_V110    = 17,
		SPEED_9600_V120    = 18,
		SPEED_14400_V34    = 19,
		SPEED_14400_V110   = 20,
		SPEED_14400_V120   = 21,
		SPEED_19200_V34    = 22,
		SPEED_19200_V110   = 23,
		SPEED_19200_V120   = 24,
		SPEED_28800_V34    = 25,
		SPEED_28800_V110   = 26,
		SPEED_28800_V120   = 27,
		SPEED_38400_V110   = 28,
		SPEED_38400_V120   = 29,
		SPEED_48000_V110   = 30,
		SPEED_48000_V120   = 31,
		SPEED_56000_V110   = 32,
		SPEED_56000_V120   = 33,
		SPEED_56000_TRANSP = 34,
		SPEED_64000_TRANSP = 35
	}
}
