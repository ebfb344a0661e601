/*
 * Provides the standard system sounds as SystemSound objects. Each property creates a new instance
 * on every access, holding a fixed type value that Play passes unchanged to the native MessageBeep
 * function. The class has only static members, so the private constructor keeps it from being
 * created.
 */
namespace InTheHand.Media
{
	/// <summary>
	/// Provides access to the sounds associated with various system events.
	/// </summary>
	/// <exclude />
	public sealed class SystemSounds
	{
		private SystemSounds() { }

		/// <summary>
		/// Gets the default beep sound.
		/// </summary>
		public static SystemSound Beep
		{
			get { return new SystemSound(0); }
		}

		/// <summary>
		/// Gets the Asterisk sound.
		/// </summary>
		public static SystemSound Asterisk
		{
			get { return new SystemSound(0x40); }
		}

		/// <summary>
		/// Gets the Exclamation sound.
		/// </summary>
		public static SystemSound Exclamation
		{
			get { return new SystemSound(0x30); }
		}

		/// <summary>
		/// Gets the Question sound.
		/// </summary>
		public static SystemSound Question
		{
			get { return new SystemSound(0x20); }
		}

		/// <summary>
		/// Gets the Hand sound.
		/// </summary>
		public static SystemSound Hand
		{
			get { return new SystemSound(0x10); }
		}
	} // SystemSounds
}
