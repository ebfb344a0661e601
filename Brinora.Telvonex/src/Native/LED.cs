/*
 * Turns one of the phone's notification LEDs on or off (on a Pocket PC LED 1 is the vibrator).
 */
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native
{
	public class LED
	{
		public enum LedState
		{
			Off = 0,
			On = 1
		}

		private const int NLED_SETTINGS_INFO_ID = 2;

		[StructLayout(LayoutKind.Sequential)]
		private struct NLED_SETTINGS_INFO
		{
			public int LedNum;
			public int OffOnBlink;
			public int TotalCycleTime;
			public int OnTime;
			public int OffTime;
			public int MetaCycleOn;
			public int MetaCycleOff;
		}

		[DllImport("coredll.dll")]
		private static extern int NLedSetDevice(int deviceId, ref NLED_SETTINGS_INFO info);

		public void SetLedStatus(int led, LedState state)
		{
			NLED_SETTINGS_INFO info = new NLED_SETTINGS_INFO();
			info.LedNum = led;
			info.OffOnBlink = (int)state;
			NLedSetDevice(NLED_SETTINGS_INFO_ID, ref info);
		}
	}
}
