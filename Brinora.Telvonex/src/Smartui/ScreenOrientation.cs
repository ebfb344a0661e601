namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the current screen orientation of the device
	/// </summary>
	public enum ScreenOrientation : byte
	{
		/// <summary>
		/// the screen width is less than the height
		/// </summary>
		PORTRAIT = 0,
		/// <summary>
		/// the screen width is greater than the height
		/// </summary>
		LANDSCAPE = 1,		
	}
}
