/*
 * The renderer's shared off-screen bitmap. Drawables paint into Graphics, and BitlitToControl
 * copies a part of it onto a control while that control paints; the alpha variant then washes
 * the copied part with a blend colour (the page is dimmed while the menu popup is open).
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Brinora.Telvonex.Smartui
{
	public sealed class SmartBackBuffer : IDisposable
	{
		private Bitmap fBitmap;
		private SmartGraphics fGraphics;

		public SmartBackBuffer(int width, int height)
		{
			fBitmap = new Bitmap(width, height);
			fGraphics = SmartGraphics.FromImage(fBitmap);
		}

		public Size Size
		{
			get { return fBitmap.Size; }
		}

		public SmartGraphics Graphics
		{
			get { return fGraphics; }
		}

		public void BitlitToControl(Control target, PaintEventArgs e, Rectangle dest, Rectangle src)
		{
			e.Graphics.DrawImage(fBitmap, dest, src, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// alpha is the weight (0-255) of the buffer's pixels against blendColor.
		/// </summary>
		public void BitlitToControl(Control target, PaintEventArgs e, Rectangle dest, Rectangle src, int alpha, Color blendColor)
		{
			BitlitToControl(target, e, dest, src);
			using (SolidBrush wash = new SolidBrush(Color.FromArgb(255 - alpha, blendColor)))
			{
				e.Graphics.FillRectangle(wash, dest);
			}
		}

		public void Dispose()
		{
			fGraphics.Dispose();
			fBitmap.Dispose();
		}
	}
}
