/*
 * Starts and stops the Smartphone's vibrator (aygshell).
 */
using System;
using System.Runtime.InteropServices;

namespace Brinora.Telvonex.Native
{
	public sealed class Vibration
	{
		private const uint INFINITE = 0xFFFFFFFF;

		[DllImport("aygshell.dll")]
		private static extern int Vibrate(uint cvn, IntPtr rgvn, int fRepeat, uint dwTimeout);

		[DllImport("aygshell.dll")]
		private static extern int VibrateStop();

		private Vibration()
		{
		}

		/// <summary>
		/// Vibrates with the default pattern until Stop.
		/// </summary>
		public static void Play()
		{
			Vibrate(0, IntPtr.Zero, 1, INFINITE);
		}

		public static void Stop()
		{
			VibrateStop();
		}
	}
}
