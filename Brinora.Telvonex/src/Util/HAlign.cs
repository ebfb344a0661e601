namespace Brinora.Telvonex.Util
{
	/// <summary>
	/// horizontal alignment mode
	/// </summary>
	public enum HAlign
	{
		/// <summary>
		/// align to left
		/// </summary>
		LEFT = 0,
		/// <summary>
		/// align center
		/// </summary>
		CENTER = 1,
		/// <summary>
		/// align to right
		/// </summary>
		RIGHT = 2,
	}
}
