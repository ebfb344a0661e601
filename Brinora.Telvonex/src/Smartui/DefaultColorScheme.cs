/*
 * The toolkit's colour scheme: white pages, blue headers and selections, grey shadows. Scroll
 * bars are drawn one colour per pixel column, so their arrays give their width. The screen width
 * is taken for schemes that size by it; this one looks the same on every screen.
 */
using System.Drawing;

namespace Brinora.Telvonex.Smartui
{
	public class DefaultColorScheme : ISmartColorScheme
	{
		private static readonly Color BLUE = Rgb(0x3A6EA5), DARK_BLUE = Rgb(0x1F4E85), NAVY = Rgb(0x1F3A60),
			PALE_BLUE = Rgb(0xDCE6F4), ICE = Rgb(0xF4F7FB), GREY = Rgb(0x808080), SILVER = Rgb(0xC0C0C0);

		private readonly Color[] fListViewItemBacks = { Color.White, Rgb(0xF2F6FB) };
		private readonly Color[] fScrollBar = { Rgb(0x222222), Rgb(0x666666), Rgb(0x888888), Rgb(0xAAAAAA), Rgb(0xCCCCCC), Rgb(0xEEEEEE) };
		private readonly Color[] fScrollSlider = { Rgb(0x1F3A60), Rgb(0x9DB7DA), Rgb(0x6A8CC8), Rgb(0x3A6EA5), Rgb(0x3A6EA5), Rgb(0x1F3A60) };
		private readonly Color[] fScrollbarInactive = { Rgb(0x999999), Rgb(0xCCCCCC), Rgb(0xDDDDDD), Rgb(0xE6E6E6), Rgb(0xEEEEEE), Rgb(0xF6F6F6) };

		public DefaultColorScheme(int screenWidth)
		{
		}

		private static Color Rgb(int rgb)
		{
			return Color.FromArgb(255, Color.FromArgb(rgb));
		}

		public Color CanvasBack => Color.White;
		public Color CanvasFore => Color.Black;
		public Color HeavyShadow => GREY;
		public Color LightShadow => SILVER;
		public Color HeaderFooterContentSeperator => Rgb(0x6A8CC8);
		public Color ListViewSelectedItemFore => Color.White;
		public Color ListViewSelectedItemBack => BLUE;
		public Color ListViewSelectedItemBorder => DARK_BLUE;
		public Color ListViewHeaderBack => PALE_BLUE;
		public Color ListViewHeaderFore => NAVY;
		public Color ListViewFooterBack => PALE_BLUE;
		public Color ListViewFooterFore => NAVY;
		public Color ListViewEmptyFore => GREY;
		public Color[] ListViewItemBacks => fListViewItemBacks;
		public Color DocumentViewHeaderBack => PALE_BLUE;
		public Color DocumentViewHeaderFore => NAVY;
		public Color DocumentViewFooterBack => PALE_BLUE;
		public Color DocumentViewFooterFore => NAVY;
		public Color DocumentViewEmptyFore => GREY;
		public Color DocumentViewBack => Color.White;
		public Color DocumentViewFore => Color.Black;
		public Color DialogBack => ICE;
		public Color DialogShadow => GREY;
		public Color DialogFore => Color.Black;
		public Color DialogBorder => BLUE;
		public Color DialogHeaderBack => BLUE;
		public Color DialogHeaderFore => Color.White;
		public Color DialogFooterBack => ICE;
		public Color DialogFooterFore => Color.Black;
		public Color ButtonBack => Rgb(0xE4E4E4);
		public Color ButtonFore => Color.Black;
		public Color ButtonBorder => GREY;
		public Color ButtonBorder2 => Color.White;
		public Color FocusedBtnBack => Rgb(0xFFE08A);
		public Color FocusedBtnFore => Color.Black;
		public Color FocusedBtnBorder => Rgb(0xE08000);
		public Color MsgBoxFore => Color.Black;
		public Color PrgrsBoxFore => DARK_BLUE;
		public Color MsgBoxBtnBorder => BLUE;
		public Color MenuShadow => GREY;
		public Color MenuFore => Color.Black;
		public Color MenuBorder => DARK_BLUE;
		public Color MenuSelectedItemBack => BLUE;
		public Color MenuSelectedItemFore => Color.White;
		public Color MenuSelectedItemBorder => DARK_BLUE;
		public Color MenuHeaderFore => NAVY;
		public Color MenuBack1 => ICE;
		public Color MenuBack2 => Rgb(0xE8EEF7);
		public Color AlphaMask => Color.White;
		public Color PrgsBarFore => BLUE;
		public Color PrgsBarBack => SILVER;
		public Color InputBoxBorder => GREY;
		public Color[] ScrollBar => fScrollBar;
		public Color[] ScrollSlider => fScrollSlider;
		public Color[] ScrollbarInactive => fScrollbarInactive;
	}
}
