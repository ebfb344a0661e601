namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the event handler delegate of the SmartProgressProvider object
	/// </summary>
	public delegate void SmartProgressEventHandler(ISmartProgressProvider provider, SmartEventArgs args);	
}
