/*
 * Battery status bits; Unknown sets every bit, so it matches every flag test.
 */
using System;

namespace Brinora.Telvonex.Native
{
	[Flags]
	public enum BatteryChargeStatus : byte
	{
		High         = 0x01,
		Low          = 0x02,
		Critical     = 0x04,
		Charging     = 0x08,
		NoSystemBattery = 0x80,

		Unknown         = 0xff,
	}
}
