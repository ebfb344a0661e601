/*
 * A vertical scroll bar drawn onto the canvas for an ISmartScrollable. The thumb covers
 * UnitsPerScreen/NumOfUnits of the bar at TopUnitIdx; a press above or below it pages, and
 * dragging it sets TopUnitIdx. Each pixel column has its own colour, so the bar is as wide as
 * the colour scheme's arrays. When everything fits, the bar is drawn in the inactive colours.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Brinora.Telvonex.Smartui
{
	public class SmartScrollBar : SmartDrawable, ISmartScrollBar
	{
		private const int MIN_THUMB_HEIGHT = 8;

		private ISmartScrollable fScrollable;
		private bool fVisible = true;
		private bool fDragging;
		private int fDragStartY;
		private int fDragStartTopUnitIdx;

		public event SmartScrollBarEventHandler VisibilityChanged;

		public SmartScrollBar() : this(null)
		{
		}

		public SmartScrollBar(ISmartScrollable scrollable)
		{
			fScrollable = scrollable;
			Width = ColorScheme.ScrollBar.Length;
		}

		public ISmartScrollable Scrollable
		{
			get { return fScrollable; }
			set { fScrollable = value; }
		}

		public bool Visible
		{
			get { return fVisible; }
			set
			{
				if (fVisible == value) return;
				fVisible = value;
				if (VisibilityChanged != null) VisibilityChanged(this);
			}
		}

		public int RendererX
		{
			get { return X; }
		}

		public int RendererY
		{
			get { return Y; }
		}

		private bool Scrolls
		{
			get { return fScrollable != null && fScrollable.NumOfUnits > fScrollable.UnitsPerScreen; }
		}

		/// <summary>
		/// The thumb in renderer coordinates.
		/// </summary>
		private Rectangle ThumbRect
		{
			get
			{
				int units = fScrollable.NumOfUnits;
				int h = (int)((long)Height * fScrollable.UnitsPerScreen / units);
				if (h < MIN_THUMB_HEIGHT) h = MIN_THUMB_HEIGHT;
				int y = (int)((long)(Height - h) * fScrollable.TopUnitIdx / (units - fScrollable.UnitsPerScreen));
				if (y < 0) y = 0;
				if (y > Height - h) y = Height - h;
				return new Rectangle(X, Y + y, Width, h);
			}
		}

		protected internal override void DoPaint(SmartGraphics g, Rectangle clipRect)
		{
			if (!fVisible || Height <= 0) return;
			bool scrolls = Scrolls;
			PaintColumns(g, scrolls ? ColorScheme.ScrollBar : ColorScheme.ScrollbarInactive, Y, Height);
			if (scrolls)
			{
				Rectangle thumb = ThumbRect;
				PaintColumns(g, ColorScheme.ScrollSlider, thumb.Y, thumb.Height);
			}
		}

		private void PaintColumns(SmartGraphics g, Color[] colors, int y, int height)
		{
			for (int i = 0; i < colors.Length && i < Width; i++)
			{
				using (Pen pen = new Pen(colors[i]))
				{
					g.DrawLine(pen, X + i, y, X + i, y + height - 1);
				}
			}
		}

		protected internal override void OnMouseDown(object sender, MouseEventArgs e)
		{
			base.OnMouseDown(sender, e);
			if (!Scrolls) return;
			Rectangle thumb = ThumbRect;
			if (e.Y < thumb.Top)
				fScrollable.ToPrevPage();
			else if (e.Y >= thumb.Bottom)
				fScrollable.ToNextPage();
			else
			{
				fDragging = true;
				fDragStartY = e.Y;
				fDragStartTopUnitIdx = fScrollable.TopUnitIdx;
			}
		}

		protected internal override void OnMouseMove(object sender, MouseEventArgs e)
		{
			base.OnMouseMove(sender, e);
			if (!fDragging || !Scrolls) return;
			int maxTop = fScrollable.NumOfUnits - fScrollable.UnitsPerScreen;
			int top = fDragStartTopUnitIdx + (int)((long)(e.Y - fDragStartY) * fScrollable.NumOfUnits / Height);
			if (top < 0) top = 0;
			if (top > maxTop) top = maxTop;
			if (top != fScrollable.TopUnitIdx) fScrollable.TopUnitIdx = top;
		}

		protected internal override void OnMouseUp(object sender, MouseEventArgs e)
		{
			base.OnMouseUp(sender, e);
			fDragging = false;
		}
	}
}
