namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the handler signagure of timer event
	/// </summary>
	/// <remarks>
	/// the method that handles timer event can use the timer object 
	/// for subsequent operations, like schedule next timer event
	/// </remarks>
	public delegate void SmartTimerCallBack(SmartTimer timer);
}
