namespace Brinora.Telvonex.Util
{
	/// <summary>
	/// Formats a byte count as B, KB or MB for display.
	/// </summary>
	public class SizeConverter
	{
		public static string ByteCntToString(int bytes)
		{
			if (bytes < 1024)
				return bytes + " B";
			else if (bytes < 1024 * 1024)
				return (bytes / 1024.0).ToString("0.#") + " KB";
			else
				return (bytes / (1024.0 * 1024.0)).ToString("0.#") + " MB";
		}
	}
}
