/*
 * Thin wrapper of a System.Drawing.Graphics with the integer drawing calls the toolkit uses. Text
 * is drawn and measured with one typographic format, so its advances match StringUtils. Like the
 * device's GDI, it ignores alpha in the colours of brushes, pens and text: colours made from a
 * plain 0xRRGGBB value (alpha 0) are drawn opaque.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Brinora.Telvonex.Smartui
{
	public sealed class SmartGraphics : IDisposable
	{
		private static readonly StringFormat TEXT_FORMAT;

		private Graphics fGraphics;

		static SmartGraphics()
		{
			TEXT_FORMAT = (StringFormat)StringFormat.GenericTypographic.Clone();
			TEXT_FORMAT.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
		}

		private SmartGraphics(Graphics g)
		{
			fGraphics = g;
		}

		public static SmartGraphics FromImage(Image image)
		{
			return new SmartGraphics(Graphics.FromImage(image));
		}

		/// <summary>
		/// The graphics keeps its own copy, so the region given is disposed here.
		/// </summary>
		public Region Clip
		{
			get { return fGraphics.Clip; }
			set
			{
				fGraphics.Clip = value;
				value.Dispose();
			}
		}

		public void ResetClip()
		{
			fGraphics.ResetClip();
		}

		public void Clear(Color color)
		{
			fGraphics.Clear(Opaque(color));
		}

		public void FillRectangle(Brush brush, int x, int y, int width, int height)
		{
			SolidBrush sb = brush as SolidBrush;
			if (sb == null || sb.Color.A != 0)
			{
				fGraphics.FillRectangle(brush, x, y, width, height);
				return;
			}
			using (SolidBrush opaque = new SolidBrush(Opaque(sb.Color)))
			{
				fGraphics.FillRectangle(opaque, x, y, width, height);
			}
		}

		public void FillRectangle(Brush brush, Rectangle rect)
		{
			FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
		}

		public void DrawRectangle(Pen pen, int x, int y, int width, int height)
		{
			using (Pen p = OpaquePen(pen))
			{
				fGraphics.DrawRectangle(p ?? pen, x, y, width, height);
			}
		}

		public void DrawLine(Pen pen, int x1, int y1, int x2, int y2)
		{
			using (Pen p = OpaquePen(pen))
			{
				fGraphics.DrawLine(p ?? pen, x1, y1, x2, y2);
			}
		}

		public void DrawImage(Image image, int x, int y, Rectangle srcRect, GraphicsUnit srcUnit)
		{
			fGraphics.DrawImage(image, x, y, srcRect, srcUnit);
		}

		public void DrawImage(Image image, Rectangle destRect, int srcX, int srcY, int srcWidth, int srcHeight,
			GraphicsUnit srcUnit, ImageAttributes imageAttr)
		{
			fGraphics.DrawImage(image, destRect, srcX, srcY, srcWidth, srcHeight, srcUnit, imageAttr);
		}

		/// <summary>
		/// Draws len characters of text from start at (x, y). The background is left as it is: the
		/// callers fill it first.
		/// </summary>
		public void DrawSubStringEx(char[] text, int start, int len, Font font, Color foreColor, Color backColor, int x, int y)
		{
			if (len > 0) DrawString(new string(text, start, len), font, foreColor, x, y);
		}

		internal void DrawString(string text, Font font, Color color, int x, int y)
		{
			using (SolidBrush brush = new SolidBrush(Opaque(color)))
			{
				fGraphics.DrawString(text, font, brush, x, y, TEXT_FORMAT);
			}
		}

		internal SizeF MeasureString(string text, Font font)
		{
			return fGraphics.MeasureString(text, font, PointF.Empty, TEXT_FORMAT);
		}

		private static Color Opaque(Color c)
		{
			return (c.A == 0) ? Color.FromArgb(255, c) : c;
		}

		/// <summary>
		/// An opaque copy of a pen whose colour has alpha 0, else null.
		/// </summary>
		private static Pen OpaquePen(Pen pen)
		{
			return (pen.Color.A == 0) ? new Pen(Opaque(pen.Color), pen.Width) : null;
		}

		public void Dispose()
		{
			if (fGraphics != null) fGraphics.Dispose();
			fGraphics = null;
		}
	}
}
