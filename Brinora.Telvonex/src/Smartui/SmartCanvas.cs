/*
 * Base class for full-screen pages drawn through the shared SmartRenderer, whose size, location,
 * visibility and scroll bar come from the renderer's visible region rather than from the
 * drawable's own rectangle. Subclasses paint in PaintCanvas and register child widgets with Add.
 * DoPaint first reports any change in the visible region's size, then runs a pending DoUpdate,
 * then paints the canvas and then its widgets. Update, Refresh and Release set a pending-update
 * flag that the next paint consumes. Navigation goes through the renderer: Show hands the canvas
 * over, SwitchBack asks the renderer to return once PreSwitchBack approves, and ShowWithCaller
 * records the sliding mode that SwithBackToCaller later uses.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Brinora.Telvonex.Smartui;

using System.Collections;

namespace Brinora.Telvonex.Smartui
{
	public abstract class SmartCanvas : SmartDrawable, ISmartMenuCommandProvider, ISmartCommandListener
	{
		protected internal static readonly Font Font = Brinora.Telvonex.Resources.AbstractImageResources.DEFAULT_CANVAS_FONT;
		protected internal static readonly Font BoldFont = Brinora.Telvonex.Resources.AbstractImageResources.DEFAULT_CANVAS_FONT_BOLD;
		protected internal static readonly int FontHeight = Brinora.Telvonex.Resources.AbstractImageResources.DEFAULT_CANVAS_FONT_HEIGHT;

		/// <summary>
		/// Set by Update, Refresh and Release, and cleared by DoUpdate, which DoPaint calls on the
		/// next paint while this flag is set.
		/// </summary>
		private bool fHasOutstandingUpdate;	
		
		/// <summary>
		/// Sliding mode for SwithBackToCaller; it only matters while fHasCaller is true, which
		/// ShowWithCaller sets and SwithBackToCaller clears.
		/// </summary>
		private SmartCanvasSlidingMode fCallerSlidingMode;
		private bool fHasCaller = false;
		
		private ArrayList fWidgets = new ArrayList();

		/// <summary>
		/// Visible region size the canvas last fitted itself to; it starts at 0x0, so a first paint
		/// with a non-empty region reports a change.
		/// </summary>
		private Size fCurFittedrVisRgnSize;
		
		public virtual ISmartScrollBar ScrollBar
		{
			get { return Renderer.ScrollBar; }
		}

		public SmartCanvas PrevCanvas
		{
			get { return Renderer.SecondTopCanvas; }
		}
		
		public bool Visible
		{
			get { return Renderer.IsVisible(this); }
		}
		
        /// <summary>
        /// These getters read the renderer's region, so the setters inherited from SmartDrawable
        /// only change a stored rectangle that these getters ignore.
        /// </summary>
        public override int Width { get { return Renderer.VisibleRgnWidth; } }
		public override int Height { get { return Renderer.VisibleRgnHeight; } }
		public override Size Size
        {
            get { return Renderer.VisibleRgnSize; }
        }
        public override Point Location
        {
            get { return Renderer.Location; }
        }

		protected internal virtual bool AllowSIP { get { return false;}}	
	
		/// <summary>
		/// Builds a new SmartWidgetCollection over fWidgets on every access.
		/// </summary>
		protected internal SmartWidgetCollection Widgets
		{
			get { return new SmartWidgetCollection(fWidgets);}
		}

		protected Size CurFittedVisRgnSize
		{
			get { return fCurFittedrVisRgnSize;}
		}
		
		protected internal virtual int WidgetWidth
		{
			get { return Width;}
		}

		protected virtual bool ToHideInputPanelOnHidden
		{
			get { return true;}
		}

		protected internal virtual bool SuppressMenuInd 
		{
			get	{return false;}
		}
		
		public virtual bool SuppressOverlay
		{
			get	{return false;}
		}

		protected internal virtual bool ShowSysMenu
		{
			get { return false; }
		}

		protected internal virtual bool SuppressIndicator(ISmartIndicatorProvider indProvider) 
		{
			return false;
		}

		public event SmartCanvasEventHandler ContentChanged;
		
		public SmartCanvas(){
			ForeColor = ColorScheme.CanvasFore;
			BackColor = ColorScheme.CanvasBack;
			fHasOutstandingUpdate = false;
			fHasCaller = false;	
		}

		/// <summary>
		/// Disposes each registered widget when the canvas is finalized.
		/// </summary>
		~SmartCanvas() {
			foreach (SmartWidget w in fWidgets) {
				w.Dispose();
			}
		}
		
		public void Show()
		{
			Renderer.ShowCanvas(this);
		}

		public void Show(SmartCanvasSlidingMode slidingMode)
		{
			Renderer.ShowCanvas(this, slidingMode);
		}
		
		/// <summary>
		/// PrevCanvas is read after ShowCanvas, so it reflects the new order; if the caller is not
		/// directly below this canvas, it is inserted there so that switching back lands on it.
		/// </summary>
		public void ShowWithCaller(SmartCanvas callerCanvas, SmartCanvasSlidingMode slidingMode)
		{
			fCallerSlidingMode = slidingMode;
			fHasCaller = true;
			Renderer.ShowCanvas(this);
			if (PrevCanvas != callerCanvas)
				Renderer.InsertBelowTop(callerCanvas);
		}
		
		public void SwitchBack()
		{
			SwitchBack(SmartCanvasSlidingMode.BACK);
		}

		public void SwitchBack(SmartCanvasSlidingMode mode)
		{
			if (PreSwitchBack()) 
				Renderer.SwitchBack(mode);
		}

		/// <summary>
		/// Uses the mode stored by ShowWithCaller only once and then clears the caller flag;
		/// without a caller it falls back to BACK.
		/// </summary>
		public void SwithBackToCaller()
		{
			if (fHasCaller) {
				SwitchBack(fCallerSlidingMode);
				fHasCaller = false;
			}
			else {
				SwitchBack();
			}
		}

		/// <summary>
		/// Hidden canvases skip the renderer entirely; Repaint and UpdateMenu follow the same rule.
		/// </summary>
		public void Invalidate()
		{	if (Visible) {
				Renderer.InvalidateCanvas();
			}
		}
		
		public void Invalidate(Rectangle rect)
		{	if (Visible)
                Renderer.InvalidateCanvas(rect);
		}

		public void Repaint(){
			if (Visible)
				Renderer.RefreshCanvas();
		}
		
		/// <summary>
		/// The flag is set before repainting so the paint runs DoUpdate; if the canvas is hidden,
		/// the flag stays set until its next paint.
		/// </summary>
		public void Refresh()
		{
			fHasOutstandingUpdate = true;
			Repaint();
		}
		
		public void UpdateMenu()
		{
			if (Visible)
				Renderer.UpdateMenu();
		}

		protected virtual void OnRendererVisibleRgnChanged(SmartRendererVisibleRgnChangedEventArgs e)
		{
		}
 			
 		protected internal virtual void PreShown(SmartCanvas canvasToHide)
 		{
 		}

 		protected internal virtual void PostHidden(SmartCanvas canvasToShow)
 		{
 		}

		protected internal void OnContentChanged()
		{
			if (ContentChanged != null) {
				ContentChanged(this);
			}
		}

		protected virtual void Add(SmartWidget widget)
		{
			fWidgets.Add(widget);
		}

		protected virtual void Remove(SmartWidget widget)
		{
			if (fWidgets.Contains(widget)) {
				fWidgets.Remove(widget);
			}
		}

		protected internal override void OnHidden()
		{
			base.OnHidden();
			if (ToHideInputPanelOnHidden) Renderer.HideInputPanel();
		}
		
		
		protected internal sealed override void DoPaint(SmartGraphics g, Rectangle clipRect)
		{
			// Example: the region goes from 240x320 to 320x240, so both flags are true; the event
			// args take the height change first and the width change second.
			if (fCurFittedrVisRgnSize != Renderer.VisibleRgnSize) {
				Size aOldSize = fCurFittedrVisRgnSize;
				fCurFittedrVisRgnSize = Renderer.VisibleRgnSize;
				OnRendererVisibleRgnChanged(new SmartRendererVisibleRgnChangedEventArgs(aOldSize.Height != fCurFittedrVisRgnSize.Height, 
					aOldSize.Width != fCurFittedrVisRgnSize.Width));
			}

			// The pending update runs before painting so that PaintCanvas sees the state DoUpdate
			// prepared.
			if (fHasOutstandingUpdate) {
				DoUpdate();
			}
			
			PaintCanvas(g, clipRect);
			
			// Widgets are drawn after the canvas, in the order they were added.
			foreach (SmartWidget w in Widgets){
				w.DoPaint(g, clipRect);
			}
		}

		public void Update()
		{
			fHasOutstandingUpdate = true;
		}

		/// <summary>
		/// Overrides should call base; otherwise the flag stays set and every paint repeats the
		/// update.
		/// </summary>
		protected virtual void DoUpdate()
		{
			fHasOutstandingUpdate = false;
			fCurFittedrVisRgnSize = Renderer.VisibleRgnSize;
		}

		/// <summary>
		/// Marks an update pending after DoRelease so the next paint rebuilds the canvas through
		/// DoUpdate.
		/// </summary>
		public void Release(bool doGC)
		{
			DoRelease();
			if (doGC) GC.Collect();
			fHasOutstandingUpdate = true;
		}

		protected virtual void DoRelease() {}

		protected internal override void OnKeyDown(object sender, KeyEventArgs e){
		}

		protected internal override void OnKeyUp(object sender, KeyEventArgs e)	{}

		/// <summary>
		/// An override that returns false cancels SwitchBack.
		/// </summary>
		protected virtual bool PreSwitchBack()
		{
			return true;
		}

		protected virtual void PaintCanvas(SmartGraphics g, Rectangle clipRect){		
		}
		
		public virtual void CommandFired(SmartCommand command, SmartCommandEventArgs e)	{}
	}
}
