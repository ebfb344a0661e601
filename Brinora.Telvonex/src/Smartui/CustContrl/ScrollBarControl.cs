/*
 * Implements a vertical scroll bar as a Windows Forms control. Drawing and hit-region geometry go
 * to an inner SmartScrollBar, while this control keeps the value state itself. Minimum, Maximum,
 * LargeChange and SmallChange clamp against each other, and Value is clamped so that a full page
 * of LargeChange units always fits up to Maximum. A press above or below the thumb pages by
 * LargeChange, and a press on the thumb starts a drag that OnMouseMove turns into value steps.
 * Every real value change raises ValueChanged and repaints through the shared back buffer.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Brinora.Telvonex.Smartui.CustContrl {

	/// <summary>
	/// Summary description for ScrollBarControl.
	/// </summary>
	public class ScrollBarControl : Control, ISmartScrollBar, ISmartScrollable {
		static readonly Color[] SCROLL_BAR_COLORS;
		static readonly Color[] SCROLL_INACTIVE_BAR_COLORS;
		static readonly Color[] SCROLL_THUMB_COLORS;
		public static readonly int DEFAULT_WIDTH;
		
		int fLargeChange;
		int fSmallChange;
		int fMinimum;
		int fMaximum;
		int fValue;
        
		SmartScrollBar fInnerScrollbar;
		bool fMousePressedOnThumb = false;
		/// <summary>
		/// Y of the last drag point that moved the value; drag offsets are measured from here.
		/// </summary>
		int fMousePressedPosY;

		/// <summary>
		/// Cached copy returned by EffectiveMouseEventRgn, rebuilt only when the inner bar's region
		/// no longer matches it.
		/// </summary>
		Rectangle fEffectiveMouseEventRgn;

		#region IVT support
		public event EventHandler ValueChanged;
		#endregion

		static ScrollBarControl() {
			
			SCROLL_BAR_COLORS = new Color[] {
				Color.FromArgb(0x222222),
				Color.FromArgb(0x666666),
				Color.FromArgb(0x888888),
				Color.FromArgb(0xaaaaaa),
				Color.FromArgb(0xcccccc),
				Color.FromArgb(0xeeeeee)
			};
			SCROLL_INACTIVE_BAR_COLORS = SCROLL_BAR_COLORS;

			SCROLL_THUMB_COLORS = new Color[] {
				Color.FromArgb(0x222222),
				Color.FromArgb(0xcccccc),
				Color.FromArgb(0x888888),
				Color.FromArgb(0x888888),
				Color.FromArgb(0x888888),
				Color.Black
			};

			// There are six bar colours, so DEFAULT_WIDTH is 6.
			DEFAULT_WIDTH = SCROLL_BAR_COLORS.Length;
		}

		#region Constructors
		public ScrollBarControl() {
			fInnerScrollbar = new SmartScrollBar(this);
			fLargeChange = 10;
			fSmallChange = 1;
			fMinimum = 0;
			fMaximum = 100;
			// fValue starts at 0, which equals the default Minimum; the control's width is taken
			// from the inner bar.
			this.Width = fInnerScrollbar.Width;
		}
		#endregion
		#region Properties

		
		public int LargeChange {
			get{
				return fLargeChange;
			}
			set {
				// Keeps LargeChange at least SmallChange; a smaller value is raised to
				// SmallChange.
				fLargeChange = value > fSmallChange ? value : fSmallChange;
			}
		}

		public int Maximum {
			get{
				return fMaximum;
			}
			set {
				// Each limit is clamped against the current opposite limit, so when raising both,
				// set Maximum first or Minimum is capped at the old Maximum. Value is not
				// re-clamped when a limit changes.
				fMaximum = value > fMinimum ? value : fMinimum;
			}
		}

		public int Minimum {
			get{
				return fMinimum;
			}
			set {
				fMinimum = value < fMaximum ? value : fMaximum;
			}
		}

		public int SmallChange {
			get{
				return fSmallChange;
			}
			set {
				fSmallChange = value < fLargeChange ? value : fLargeChange;
			}
		}
		
		public int Value {
			get{
				return fValue;
			}
			set {
				// Clamps to Minimum through Maximum - LargeChange + 1 so the last page stays full;
				// with the defaults 0, 100 and 10 the largest value is 91, so setting 95 stores
				// 91.
				int valueLegalityConfirmed = value > fMaximum - LargeChange + 1 ? fMaximum - LargeChange + 1 : value;
				valueLegalityConfirmed = valueLegalityConfirmed < fMinimum ? fMinimum : valueLegalityConfirmed;
				// The event and the repaint happen only on a real change, so setting the same
				// value, or one that clamps to it, does nothing.
				if(valueLegalityConfirmed != fValue) {
					fValue = valueLegalityConfirmed;
					OnValueChanged(EventArgs.Empty);
					Refresh();
				}
			}
		}

		protected virtual void OnValueChanged(EventArgs e) {
			if (ValueChanged != null) {
                ValueChanged(this, e);
			}
		}
		#endregion
		#region ISmartScrollBar Members
		#region Smart Scroll support
		public int NumOfUnits {
			get {
				return Range;
			}
		}
		
		public int TopUnitIdx {
			get {
				// Offset of the value from Minimum; the setter ignores writes.
				return fValue - fMinimum;
			}
			set {
				//do nothing
			}
		}
		
		public int UnitsPerScreen {
			get {
				return LargeChange;
			}
		}

		public void ToNextPage() {
		}

		public void ToPrevPage() {
		}

		public void ScrollUp(int clines) {
		}

		public void ScrollDown(int clines) {
		}
		#endregion
		public ISmartScrollable Scrollable {
			get {
				return fInnerScrollbar.Scrollable;
			}
			set {
			}
		}

		int ISmartScrollBar.Height {
			get {
				return this.Height;
			}
			set {
				this.Height = value;
			}
		}

		int ISmartScrollBar.Width {
			get {
				return this.Width;
			}
			set {
				this.Width = value;
			}
		}

		public int RendererX {
			get {
				return Bounds.X;
			}
		}

		public int RendererY {
			get {
				return Bounds.Y;
			}
		}

		#region Implementation of ISmartVisibilityNotifier
		public event SmartScrollBarEventHandler VisibilityChanged;
		void FireVisibilityChanged() {
			if(VisibilityChanged != null) {
				VisibilityChanged(this);
			}
		}

		public new bool Visible {
			get {
				return base.Visible;
			}
			set {
				base.Visible = value;
				FireVisibilityChanged();
			}
		}


		public Rectangle EffectiveMouseEventRgn {
			get {
				// Region of the inner bar in the parent's coordinates: it is aligned to this
				// control's right edge and shifted down by Top. The cached rectangle is updated
				// only when one of its fields differs.
				if(fEffectiveMouseEventRgn.X != this.Right - fInnerScrollbar.EffectiveMouseEventRgn.Width ||
					fEffectiveMouseEventRgn.Y != fInnerScrollbar.EffectiveMouseEventRgn.Y + this.Top ||
					fEffectiveMouseEventRgn.Width != fInnerScrollbar.EffectiveMouseEventRgn.Width ||
					fEffectiveMouseEventRgn.Height != fInnerScrollbar.EffectiveMouseEventRgn.Height
					) {
					fEffectiveMouseEventRgn.X = this.Right - fInnerScrollbar.EffectiveMouseEventRgn.Width;
					fEffectiveMouseEventRgn.Y = fInnerScrollbar.EffectiveMouseEventRgn.Y + this.Top;
					fEffectiveMouseEventRgn.Width = fInnerScrollbar.EffectiveMouseEventRgn.Width;
					fEffectiveMouseEventRgn.Height = fInnerScrollbar.EffectiveMouseEventRgn.Height;
				}
				return fEffectiveMouseEventRgn;
			}
		}

		#endregion
		#endregion
		#region Overriden methods 

		public new void Show() {
			base.Show();
			FireVisibilityChanged();
		}

		public new void Hide() {
			base.Hide();
			FireVisibilityChanged();
		}

		#region Painting methods
		/// <summary>
		/// Description copied from class: 
		/// Control Paints the background of the control.
		/// 
		/// Notes to Inheritors: When overriding OnPaintBackground in a 
		/// derived class, be sure to call the base class's OnPaintBackground 
		/// method so that registered delegates receive the event.
		/// 
		/// Parameters: e - A PaintEventArgs that contains information about 
		/// the control to paint.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaintBackground(PaintEventArgs e) {
			
		}

		/// <summary>
		/// Description copied from class: 
		/// Control Paints the control.
		/// 
		/// Notes to Inheritors: When overriding OnPaint in a derived class, 
		/// be sure to call the base class's OnPaint method so that registered 
		/// delegates receive the event.
		/// 
		/// Parameters: e - A PaintEventArgs that contains information about 
		/// the control to paint.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e) {
			// Sizes the inner bar to the client area and draws it into the renderer's shared back
			// buffer, then copies the client area to the screen. The clip is reset afterwards so
			// it does not stay on the shared graphics.
			SmartGraphics graphics = BackBuffer.Graphics;
			fInnerScrollbar.X = this.ClientRectangle.X;
			fInnerScrollbar.Y = this.ClientRectangle.Y;
			fInnerScrollbar.Height = this.ClientRectangle.Height;
			fInnerScrollbar.DoPaint(graphics, e.ClipRectangle);
			BackBuffer.BitlitToControl(this, e, this.ClientRectangle, this.ClientRectangle);
			graphics.ResetClip();
		}

		#endregion
		#region Event handler
		/// <summary>
		/// Lets other code forward its mouse events into this control's handlers, so the same
		/// paging and dragging logic runs.
		/// </summary>
		protected internal void HandleMouseDown(object sender, MouseEventArgs e) {
			this.OnMouseDown(e);
		}

		protected internal void HandleMouseUp(object sender, MouseEventArgs e) {
			this.OnMouseUp(e);
		}

		protected internal void HandleMouseMove(object sender, MouseEventArgs e) {
			this.OnMouseMove(e);
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown (e);
			Rectangle sliderRect = SliderRect;
			// Only Y is tested: X 0 always lies inside the thumb, which starts at 0.
			if(sliderRect.Contains(0, e.Y)) {
				fMousePressedOnThumb = true;
				fMousePressedPosY = e.Y;
			} else if(e.Y > sliderRect.Y + sliderRect.Height) {
				// A press below the thumb pages forward and a press above it pages back; the Value
				// setter clamps the result.
				this.Value += this.LargeChange;
			} else if(e.Y < sliderRect.Y){
				this.Value -= this.LargeChange;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp (e);
			fMousePressedOnThumb = false;
		}
		
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove (e);
			// The drag counts only while the pointer is inside the current thumb, which moves as
			// the value changes.
			if(fMousePressedOnThumb && SliderRect.Contains(0, e.Y)) {
				// Pixels become units by Range / Height with integer division: with Height 200 and
				// Range 101, a 5-pixel move gives 505 / 200 = 2. Moves that round to 0 keep the
				// old anchor, so small steps add up.
				int valueOffset = (e.Y - fMousePressedPosY) * Range / Height;
				if(valueOffset != 0) {
					fMousePressedPosY = e.Y;
					this.Value += valueOffset;
				}
			}
		}

		#endregion

		#endregion
		#region Private Utils
		/// <summary>
		/// Thumb rectangle, scaled by Height / Range and rounded up. With Height 200, Range 101,
		/// Value 50 and LargeChange 10, Y is ceil(99.01) = 100 and the height is ceil(19.8) = 20.
		/// </summary>
		Rectangle SliderRect {
			get {
				return new Rectangle(0, 
					(int)Math.Ceiling((double)((Value - Minimum) * Height) / (double)Range),
					Width,
					(int)Math.Ceiling((double)(LargeChange * Height) / (double)Range));
			}
		}

		/// <summary>
		/// Inclusive count of values, so Minimum 0 and Maximum 100 give 101.
		/// </summary>
		int Range {
			get {
				return fMaximum - fMinimum + 1;
			}
		}

		SmartBackBuffer BackBuffer {
			get {
				return SmartRenderer.INST.BackBuffer;
			}
		}
		#endregion


	}
}
