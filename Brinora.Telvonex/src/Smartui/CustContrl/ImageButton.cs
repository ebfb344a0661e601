/*
 * Draws an image as a button that can take focus. The control sizes itself to the image, and
 * OnPaint renders into an offscreen bitmap that is then copied to the screen in one draw. Mouse
 * down and up toggle a pushed look, focus events toggle a frame, and each change invalidates the
 * control so it repaints. The Up and Down keys move focus to the previous or next usable sibling
 * in the parent's control list, wrapping around at either end.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Native;

namespace Brinora.Telvonex.Smartui.CustContrl
{
	/// <summary>
	/// Summary description for ImageButton.
	/// </summary>
	public class ImageButton : System.Windows.Forms.Control
	{
		Image fImage;
		bool bPushed;
		bool bFocused;

		/// <summary>
		/// Created at the client size of the first paint and recreated when the client size changes.
		/// </summary>
		Bitmap m_bmpOffscreen;

		public  Image Image
		{
			get
			{
				return fImage;
			}
			set
			{
				fImage=value;
				// Setting an image resizes the control to match it exactly, so the next paint
				// draws the image at 0,0 uncropped.
				this.Width = fImage.Width;
				this.Height = fImage.Height;
				Invalidate();
			}
		}

		public ImageButton(Image img) : base()
		{
			fImage = img;
			bPushed = false;
			this.Width = fImage.Width;
			this.Height = fImage.Height;
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// a paint that comes after the view took the button off its form has no parent to blend into
			if (Parent == null) return;
			if (m_bmpOffscreen==null || m_bmpOffscreen.Width!=this.ClientSize.Width || m_bmpOffscreen.Height!=this.ClientSize.Height)
			{
				if (m_bmpOffscreen!=null) m_bmpOffscreen.Dispose();
				m_bmpOffscreen=new Bitmap(this.ClientSize.Width,this.ClientSize.Height);
			}

			Graphics g = Graphics.FromImage(m_bmpOffscreen);
			
			// Paint background
			g.Clear(this.BackColor);
			Rectangle r;

			Brush bck;
			// When pushed the fill is light gray; otherwise it is the parent's background colour,
			// so the button blends in.
			if (!bPushed)
				bck = new SolidBrush(Parent.BackColor);
			else
				bck = new SolidBrush(Color.LightGray);
      
			g.FillRectangle(bck, this.ClientRectangle);
			bck.Dispose();

			if (null!=fImage)
			{
				// Centers the image, clamped at 0, and crops it to the control. A 40-pixel control
				// with a 32-pixel image gives x = 4, while a 48-pixel image gives x = 0 and width
				// 40.
				int	x = Math.Max((this.Width - fImage.Width)/2, 0);
				int	y = Math.Max((this.Height - fImage.Height)/2, 0);
				int width = Math.Min(fImage.Width, this.Width);
				int height = Math.Min(fImage.Height, this.Height);
				if (!bPushed)
				{
					r = new Rectangle(x,y,width,height);
				}
				else
				{
					// When pushed, the image shifts one pixel right and down.
					r = new Rectangle(x + 1, y + 1, width, height);
				}

				g.DrawImage(fImage, r, 0, 0, width, height, GraphicsUnit.Pixel, AbstractImageResources.MASK_IMG_ATTR);
			}


      
				if(bPushed || bFocused)
				{
				r = this.ClientRectangle;
				// Shrinking by one keeps the right and bottom edges of the frame inside the
				// control.
				r.Width -= 1;
				r.Height -= 1;
				using (Pen pen = new Pen(Color.Black)) g.DrawRectangle(pen, r);
			}
			g.Dispose();
			e.Graphics.DrawImage(this.m_bmpOffscreen,0,0);

			base.OnPaint(e);
		}

		/// <summary>
		/// Left empty so the background is not erased before the offscreen copy covers it.
		/// </summary>
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
		}

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseDown(e);
			bPushed = true;
			Invalidate();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			bFocused = true;
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus (e);
			bFocused = false;
			Invalidate();
		}

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseUp(e);
			bPushed = false;
			Invalidate();
		}


		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case Keys.Up :
					PassFocusUp();		
					e.Handled = true;	
					break;
				case Keys.Down :
					PassFocusDown();	
					e.Handled = true;	
					break;
				default :
					base.OnKeyDown(e);
					break;
			}
		}

		private void PassFocusUp()
		{
			int	iIndex = Parent.Controls.IndexOf(this);
			int	iCount = Parent.Controls.Count;
			// Adding iCount before the modulo wraps from the first control to the last; with 5
			// controls and this one at index 0, the search starts at 4.
			int	iFind  = (iIndex - 1 + iCount) % iCount;
			// Stops at the first visible, enabled control that is not a Label. If there is none,
			// the search comes back to this control and focus stays where it is.
			while (iFind != iIndex)
			{
				Control crl = Parent.Controls[iFind];
				if (crl.Visible && crl.Enabled && !(crl is Label))
				{
					Parent.Controls[iFind].Focus();
					break;	//Done, break to find the first visible control AFTER current control
				}
				iFind = (iFind - 1 + iCount) % iCount;
			}
		}

		private void PassFocusDown()
		{
			int	iIndex = Parent.Controls.IndexOf(this);
			int	iCount = Parent.Controls.Count;
			// The same search as PassFocusUp in the other direction, wrapping from the last
			// control to index 0.
			int	iFind  = (iIndex + 1) % iCount;
			while (iFind != iIndex)
			{
				Control crl = Parent.Controls[iFind];
				if (crl.Visible && crl.Enabled && !(crl is Label))
				{
					Parent.Controls[iFind].Focus();
					break;	//Done, break to find the first visible control AFTER current control
				}
				iFind = (iFind + 1) % iCount;
			}
		}
	}
}
