namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the delegate to handle the event when the indicator change happens
	/// </summary>
	public delegate void SmartIndicatorChangedHandler(ISmartIndicatorProvider provider);
}
