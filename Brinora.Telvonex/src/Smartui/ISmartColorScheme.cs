/*
 * Declares the colors the user interface is painted with, as read-only properties grouped by
 * element: canvas, shadows, list view, document view, dialog, buttons, message and progress boxes,
 * menu, progress bar, input box and scroll bar. One implementation supplies a whole scheme, so
 * code reading the same instance draws with one shared palette.
 */
namespace Brinora.Telvonex.Smartui
{
	using System.Drawing;

	/// <summary>
	/// color scheme for all graphical user interfaces
	/// </summary>
	public interface ISmartColorScheme
	{
		/// <summary>
		/// These are getters only, and the interface offers no way to change a color, so a
		/// different look comes from a different implementation.
		/// </summary>
		Color CanvasBack { get; }
		Color CanvasFore { get; }
		Color HeavyShadow { get; }
		Color LightShadow { get; }
		Color HeaderFooterContentSeperator { get; }
		Color ListViewSelectedItemFore { get; }
		Color ListViewSelectedItemBack { get; }
		Color ListViewSelectedItemBorder { get; }
		Color ListViewHeaderBack { get; }
		Color ListViewHeaderFore { get; }
		Color ListViewFooterBack { get; }
		Color ListViewFooterFore { get; }
		Color ListViewEmptyFore { get; }
		/// <summary>
		/// This is one of four members that return an array rather than a single color, and the
		/// interface fixes neither its length nor its order.
		/// </summary>
		Color[] ListViewItemBacks { get; }
		Color DocumentViewHeaderBack { get; }
		Color DocumentViewHeaderFore { get; }
		Color DocumentViewFooterBack { get; }
		Color DocumentViewFooterFore { get; }
		Color DocumentViewEmptyFore { get; }
		Color DocumentViewBack { get; }
		Color DocumentViewFore { get; }
		Color DialogBack { get; }
		Color DialogShadow { get; }
		Color DialogFore { get; }
		Color DialogBorder { get; }
		Color DialogHeaderBack { get; }
		Color DialogHeaderFore { get; }
		Color DialogFooterBack { get; }
		Color DialogFooterFore { get; }
		Color ButtonBack { get; }
		Color ButtonFore { get; }
		Color ButtonBorder { get; }
		Color ButtonBorder2 { get; }
		Color FocusedBtnBack { get; }
		Color FocusedBtnFore { get; }
		Color FocusedBtnBorder { get; }
		Color MsgBoxFore { get; }
		Color PrgrsBoxFore { get; }
		Color MsgBoxBtnBorder { get; }
		Color MenuShadow { get; }
		Color MenuFore { get; }
		Color MenuBorder { get; }
		Color MenuSelectedItemBack { get; }
		Color MenuSelectedItemFore { get; }
		Color MenuSelectedItemBorder { get; }
		Color MenuHeaderFore { get; }
		Color MenuBack1 { get; }
		Color MenuBack2 { get; }
		Color AlphaMask { get; }
		Color PrgsBarFore { get; }
		Color PrgsBarBack { get; }
		Color InputBoxBorder { get; }
		Color[] ScrollBar { get; }
		Color[] ScrollSlider { get; }
		Color[] ScrollbarInactive { get; }
	}
}
