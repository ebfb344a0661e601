namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the event handler delegate of msg box
	/// </summary>
	public delegate void SmartMsgBoxEventHandler(SmartMsgBox msgBox);
}
