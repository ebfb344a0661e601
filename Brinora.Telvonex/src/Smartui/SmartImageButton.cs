/*
 * Wraps an ImageButton so it can act as a toolkit widget. NativeControl exposes the inner button
 * for hosting, Image passes straight through to it, and the inner button's Click is relayed to
 * subscribers of Clicked.
 */
using System;
using System.Drawing;

using Brinora.Telvonex.Smartui.CustContrl;

namespace Brinora.Telvonex.Smartui
{
	
	public class SmartImageButton : SmartWidget
	{
		private ImageButton fBitmapButton;
		
		
		internal override System.Windows.Forms.Control NativeControl 
		{
			get {
				return fBitmapButton;
			}
		}
		
		public Image Image
		{
			get{
				return fBitmapButton.Image;
			}
			set{
				fBitmapButton.Image = value;
			}
		}
		
		public SmartImageButton(Image img)
		{
			fBitmapButton = new ImageButton(img);
			fBitmapButton.Click += new EventHandler(fBitmapButton_Click);
		}
		
		private EventHandler fClicked;
		public event EventHandler Clicked {
			add {
				// Adding and removing handlers under a lock on this keeps concurrent subscriptions
				// from losing one another's delegates.
				lock (this) fClicked = (EventHandler)Delegate.Combine(fClicked, value);
			}
			remove {
				lock (this) fClicked = (EventHandler)Delegate.Remove(fClicked, value);
			}
		}
		
		/// <summary>
		/// Passes on the inner button's own sender, not this widget, so handlers receive the
		/// ImageButton.
		/// </summary>
		private void fBitmapButton_Click(object sender, EventArgs e)
		{
			if (fClicked != null) fClicked(sender, e);
		}
		
		protected internal override void DoPaint(SmartGraphics g, Rectangle clipRect) {
		}

	}
}
