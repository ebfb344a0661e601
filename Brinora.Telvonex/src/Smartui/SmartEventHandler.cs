namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the general even handler 
	/// </summary>
	public delegate void SmartEventHandler(object sender, SmartEventArgs args);
}
