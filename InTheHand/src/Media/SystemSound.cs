/*
 * Plays one system sound by passing its stored type value to the coredll MessageBeep function.
 */
using System.Runtime.InteropServices;

namespace InTheHand.Media
{
	/// <summary>
	/// Represents a system sound. This class cannot be inherited.
	/// </summary>
	/// <exclude />
	public sealed class SystemSound
	{
		private int soundType;

		/// <summary>
		/// Declared as returning void, so whether the beep succeeded is never reported to callers.
		/// </summary>
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern void MessageBeep(int type);		

		internal SystemSound(int soundType)
		{
			this.soundType = soundType;
		}
		
		/// <summary>
		/// Plays the system sound.
		/// </summary>
		public void Play()		
		{
		  MessageBeep(soundType);
		}
	} // SystemSound
}
