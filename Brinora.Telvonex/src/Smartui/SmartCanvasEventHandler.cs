namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the event handler delegate of the canvas event 
	/// </summary>
	public delegate void SmartCanvasEventHandler(SmartCanvas canvas);
}
