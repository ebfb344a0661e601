namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the sliding mode of a canvas
	/// </summary>
	public enum SmartCanvasSlidingMode
	{
		/// <summary>
		/// A to B, somewhat equal to left slide into 
		/// </summary>
		FORWARD = 0, 
		/// <summary>
		/// B to A, somewhat equal to right slide into 
		/// </summary>
		BACK = 1, 
		/// <summary>
		/// will not involve in any sliding
		/// </summary>
		NONE = 2, 
	}
}
