/*
 * The page the renderer shows after the idle interval: a dark screen with the application icon,
 * the time and the date, without overlays, menu or indicators. Any key (handled by the renderer)
 * or tap goes back to the page below.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Smartui
{
	public class ScreenSaver : SmartCanvas
	{
		private static readonly Font CLOCK_FONT = new Font(FontFamily.GenericSansSerif, 20.0f, FontStyle.Bold);
		private static readonly Color BACK = Color.FromArgb(255, 16, 24, 40);
		private static readonly Color FORE = Color.FromArgb(255, 200, 210, 230);

		public override bool SuppressOverlay
		{
			get { return true; }
		}

		protected internal override bool SuppressMenuInd
		{
			get { return true; }
		}

		protected internal override bool SuppressIndicator(ISmartIndicatorProvider indProvider)
		{
			return true;
		}

		protected override void PaintCanvas(SmartGraphics g, Rectangle clipRect)
		{
			g.Clear(BACK);
			Image icon = ImageResources.INSTANCE.Get("TELVONEX_ICON");
			int clockHeight = StringUtils.MeasureFontHeight(CLOCK_FONT);
			int y = (Height - icon.Height - clockHeight - FontHeight) >> 1;
			ImageUtils.DrawImage(g, icon, 0, y, Width, icon.Height, AbstractImageResources.MASK_IMG_ATTR,
				HAlign.CENTER, VAlign.TOP, false);
			y += icon.Height;
			DateTime now = DateTime.Now;
			StringUtils.DrawString(g, TimeConverter.DateTimeToHourMinString(now), CLOCK_FONT, FORE,
				0, y, Width, clockHeight, HAlign.CENTER, VAlign.TOP);
			y += clockHeight;
			StringUtils.DrawString(g, now.ToLongDateString(), Font, FORE, 0, y, Width, FontHeight, HAlign.CENTER, VAlign.TOP);
		}

		protected internal override void OnMouseUp(object sender, MouseEventArgs e)
		{
			base.OnMouseUp(sender, e);
			SwitchBack(SmartCanvasSlidingMode.NONE);
		}
	}
}
