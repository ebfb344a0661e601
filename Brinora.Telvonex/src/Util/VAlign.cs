namespace Brinora.Telvonex.Util
{
	/// <summary>
	/// virtical alignment mode
	/// </summary>
	public enum VAlign
	{
		/// <summary>
		/// alignt to the top
		/// </summary>
		TOP = 0,
		/// <summary>
		/// alight to the center
		/// </summary>
		CENTER = 1,
		/// <summary>
		/// align to the bottom
		/// </summary>
		BOTTOM = 2,
	}
}
