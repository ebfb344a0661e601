namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the interface of the scrollbar
	/// </summary>
	public interface ISmartScrollBar
	{
		/// <summary>
		/// triggered when the scrollbar is set visible or unvisible
		/// </summary>
		event SmartScrollBarEventHandler VisibilityChanged;
		/// <summary>
		/// the object to be scrolled
		/// </summary>
		ISmartScrollable Scrollable
		{
			get; set;
		}
		/// <summary>
		/// teh visiibility of the scrollbar
		/// </summary>
		bool Visible
		{
			get; set;
		}
		/// <summary>
		/// the height of the scrollbar
		/// </summary>
		int Height
		{
			get; set;
		}
		/// <summary>
		/// the width fo the scrollbar
		/// </summary>
		int Width
		{
			get; set;
		}
		/// <summary>
		/// X position of the renderer draws the scrollbar
		/// </summary>
		int RendererX { get; }
		/// <summary>
		/// Y position of the renderer draws the scrollbar
		/// </summary>
		int RendererY { get; }
	}
}
