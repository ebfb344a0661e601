/*
 * String helpers the Compact Framework's String class lacks.
 */
namespace InTheHand
{
	/// <summary>
	/// String Related Methods
	/// </summary>
	public sealed class String2
	{
		private String2() { }

		/// <summary>
		/// Indicates whether the specified string is null or an empty string.
		/// </summary>
		public static bool IsNullOrEmpty(string value)
		{
			return value == null || value.Length == 0;
		}
	}
}
