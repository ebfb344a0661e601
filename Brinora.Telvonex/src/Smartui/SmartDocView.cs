using System;
using System.Drawing;
using System.Windows.Forms;

namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// A document view for Telvonex/Smart UI
	/// </summary>
	public class SmartDocView : SmartView
	{
		private SmartDocControl fDocCtrl;

		public virtual ISmartDocument Input
		{	get { return fDocCtrl.Input; }
			set { fDocCtrl.Input = value; }
		}

		public ISmartDocLineTagDetector DocTagDetector
		{	get	{ return fDocCtrl.DocTagDetector; }
			set	{ fDocCtrl.DocTagDetector = value; }
		}

		public bool PreserveViewPort
		{
			set	{fDocCtrl.PreserveViewPort = value; }
		}

		public override ISmartScrollBar ScrollBar
		{	get {return fDocCtrl.ScrollBar; }
		}

		protected Rectangle ViewPort
		{	get	{ return fDocCtrl.ViewPort; }
			set	{fDocCtrl.ViewPort = value; }
		}

		protected int NumOfLines
		{
			get { return fDocCtrl.NumOfLines; }
		}

		public SmartDocView(string title, Image titleImage) : base(title, titleImage)
		{
			fDocCtrl = new SmartDocControl(this);
			fDocCtrl.ShowFrame = false;
			Input = null;
		}

		public SmartDocView(string title) : this(title, null)
		{}

		public SmartDocView() : this(null, null)
		{}


		protected override void OnRendererVisibleRgnChanged(SmartRendererVisibleRgnChangedEventArgs e)
		{
			base.OnRendererVisibleRgnChanged (e);
			if (e.WidthChanged)
				Update();
		}

		protected override void DoRelease()
		{
			base.DoRelease ();
			fDocCtrl.DoRelease();
		}

		protected override void DoUpdate()
		{
			base.DoUpdate();
			fDocCtrl.DoUpdate();
		}

		protected override void PaintContent(SmartGraphics g,Rectangle clipRect)
		{
			fDocCtrl.DoPaint(g, clipRect);
		}

		protected override void CalcRegions(SmartGraphics g)
		{
			base.CalcRegions (g);
			fDocCtrl.RectangleToRenderer = ContentRegion;
		}

		protected override bool ShowHeader
		{	get {return true; }
		}

		protected override Color ShadowColor
		{	get { return SmartDrawable.ColorScheme.DocumentViewHeaderBack;}
		}
		protected override Color HeaderBackColor
		{	get {return SmartDrawable.ColorScheme.DocumentViewHeaderBack;}
		}
		protected override Color HeaderForeColor
		{	get {return SmartDrawable.ColorScheme.DocumentViewHeaderFore; }
		}
		protected override Color FooterBackColor
		{	get {return SmartDrawable.ColorScheme.DocumentViewFooterBack; }
		}
		
		protected override Color FooterForeColor
		{	get {return SmartDrawable.ColorScheme.DocumentViewFooterFore;}

		}



		#region Overrides Event Handling

		protected internal override void OnKeyDown(object sender, KeyEventArgs e)
		{
			base.OnKeyDown (sender, e);
			if (e.Handled)
				return;
			fDocCtrl.OnKeyDown(sender, e);
			if (e.Handled)
				return;
			e.Handled = true;		//means eat it, since it's not refused by doc view
			switch (e.KeyCode)
			{
				case Keys.Back:
					e.Handled = false;
					break;
			}
		}

		protected internal override void OnKeyUp(object sender, KeyEventArgs e)
		{
			base.OnKeyUp (sender, e);
			if (e.Handled)
				return;
			fDocCtrl.OnKeyUp(sender, e);
		}

		protected internal override void OnMouseDown(object sender, MouseEventArgs e)
		{
			base.OnMouseDown (sender, e);
			int x = e.X + this.X;
			int y = e.Y + this.Y;
			if (ContentRegion.Contains(x,y))
			{
				fDocCtrl.OnMouseDown (sender, e);
			}
		}

		protected internal override void OnMouseMove(object sender, MouseEventArgs e)
		{
			base.OnMouseMove (sender, e);
			int x = e.X + this.X;
			int y = e.Y + this.Y;
			if (ContentRegion.Contains(x,y))
			{
				fDocCtrl.OnMouseMove (sender, e);
			}
		}

		protected internal override void OnMouseUp(object sender, MouseEventArgs e)
		{
			base.OnMouseUp (sender, e);
			int x = e.X + this.X;
			int y = e.Y + this.Y;
			if (ContentRegion.Contains(x,y))
			{
				fDocCtrl.OnMouseUp (sender, e);
			}
		}

		#endregion
	}
}
