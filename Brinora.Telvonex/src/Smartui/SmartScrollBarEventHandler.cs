namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the event handler delegate of the visible changed event of a scrollbar
	/// </summary>
	public delegate void SmartScrollBarEventHandler(ISmartScrollBar sender);
}
