/*
 * SmartRenderer is a single shared control that stacks two child panels: a canvas panel showing
 * the top of a stack of SmartCanvas screens with a horizontal slide animation, and an overlay
 * panel above it showing the top of a stack of SmartOverlay popups. Both panels paint into one
 * back buffer owned by the renderer and then blit it to screen, blended with white while menu
 * items are open. Calls from other threads are marshalled onto the creator thread by small task
 * classes whose EventHandler is passed to Invoke. Key and mouse input goes to the menu first, then
 * to the visible top overlay, otherwise to the top canvas. Each input also resets an idle clock
 * that can suspend the shared timer and show a screen saver canvas. AppendToForm sizes the buffers
 * that painting reads, and Start then adds the panels and menu controls.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui.CustContrl;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// SmartRenderer is the super control for all Smart UI controls.
	/// In another word, all Smart UI controls are aggregated in SmartRenderer.
	/// Furthermore screen orientation of the renderer can be accessed from
	/// all controls, and it provides thread safe access to all controls (relieve
	/// programmers from the pain of thread safe issues).
	/// <p>There is exactly <b>ONE</b> renderer in a Smart UI application. It
	/// can be accessed from the application via the static 
	/// {@link #INST SmartRenderer.INST } interface.
	/// </p>
	/// </summary>
	public sealed class SmartRenderer : Control, ISmartMenuCommandProvider, ISmartCommandListener
	{
		/// <summary>
		/// Panel drawn above the canvas panel; the last element of its overlay stack is the top
		/// overlay, which is the only one painted and given mouse input, and the panel's bounds
		/// follow that overlay's RectangleToRenderer.
		/// </summary>
		private sealed class SmartOverlayRenderer : System.Windows.Forms.Panel
		{
			private SmartRenderer fRenderer = null;
			/// <summary>
			/// A synchronized ArrayList; compound check-then-act sequences still lock SyncRoot so a
			/// concurrent Remove cannot slip in between.
			/// </summary>
			private ArrayList fOverlayStack = null;//SmartOverlayStack
			/// <summary>
			/// Set only when ShowRenderer actually shows the panel and cleared by HideRenderer;
			/// PopOverlay reads it to decide whether the panel still has to be shown.
			/// </summary>
			private bool fShown = false;

			internal event SmartEventHandler PreOverlayShown;

			internal event SmartEventHandler PostOverlayHidden;

			/// <summary>
			/// The lock makes the count check and the index read one step; an empty stack yields
			/// null.
			/// </summary>
			internal SmartOverlay TopOverlay
			{
				get
				{
					lock(fOverlayStack.SyncRoot)
					{
						if (fOverlayStack.Count > 0)
							return (SmartOverlay) fOverlayStack[fOverlayStack.Count-1];
						return null;
					}
				}
			}

			internal bool Shown
			{
				get
				{
					return fShown;
				}
			}

			internal object SyncRoot
			{
				get
				{
					return fOverlayStack.SyncRoot;
				}
			}

			internal SmartOverlayRenderer(SmartRenderer renderer)
			{
				fRenderer = renderer;
				fOverlayStack = ArrayList.Synchronized(new ArrayList());
				// Keeps the top overlay centred whenever the renderer's visible region changes
				// size.
				renderer.VisibleRgnChanged += new SmartEventHandler(OnRendererVisibleRegnChanged);
			}

			private void OnRendererVisibleRegnChanged(object sender, SmartEventArgs args)
			{
				if (this.Visible)
				{
					// Re-center overlay.
					SmartOverlay overlay = TopOverlay;
					if (overlay != null)
					{
						CenterOverlay(overlay);
					}
				}
			}

			/// <summary>
			/// Shows nothing unless there is an overlay and a top canvas that does not suppress
			/// overlays, so fShown stays false in that case; PreOverlayShown fires before the
			/// overlay's OnShown and before the panel appears, and focus goes to the outer renderer
			/// so keys still pass through OnKeyDownFired.
			/// </summary>
			internal void ShowRenderer()
			{
				SmartOverlay overlay = TopOverlay;
				SmartCanvas canvas = fRenderer.TopCanvas;
				if ((overlay != null) && (canvas != null) && (!canvas.SuppressOverlay))
				{
					fShown = true;
					if (PreOverlayShown != null)
						PreOverlayShown(this, SmartEventArgs.Empty);
					overlay.OnShown();
					this.Show();
					fRenderer.Focus();
				}
			}

			/// <summary>
			/// Hides unconditionally and raises PostOverlayHidden only after the panel is hidden.
			/// </summary>
			internal void HideRenderer()
			{
				fShown = false;
				this.Hide();

				if (PostOverlayHidden != null)
					PostOverlayHidden(this, SmartEventArgs.Empty);
			}

			/// <summary>
			/// Only the top overlay gets OnHidden; a lower overlay is removed silently, and an
			/// overlay not in the stack makes the method return before any repaint or menu update.
			/// </summary>
			internal void CloseOverlay(SmartOverlay overlay)
			{
				if (overlay == null)
					return;
				if (overlay == TopOverlay)
					overlay.OnHidden();

				lock (SyncRoot)
				{
					if (fOverlayStack.Contains(overlay))
						fOverlayStack.Remove(overlay);
					else
						return;
				}

				// The overlay now exposed is re-centred, told it is shown, and the panel is
				// resized to it; an empty stack hides the whole overlay panel instead.
				SmartOverlay topOverlay = TopOverlay;
				if (topOverlay != null)
				{
					CenterOverlay(topOverlay);
					topOverlay.OnShown();
					if (!this.Bounds.Equals(topOverlay.RectangleToRenderer))
						this.Bounds = topOverlay.RectangleToRenderer;
				}
				else
				{
					fRenderer.HideOverlayRenderer();
				}

				// The menu is rebuilt because MenuCmds takes its commands from the top overlay
				// when there is one.
				fRenderer.UpdateMenu();
				//not invoke, because this may be called in anthor worker thread.
				this.Invalidate();
			}

			/// <summary>
			/// Moves or adds the overlay to the top: any existing entry is removed first so the
			/// stack never holds it twice, the overlay beneath is told it is hidden, and the new
			/// one is centred before being appended.
			/// </summary>
			internal void PopOverlay(SmartOverlay overlay)
			{
				if (overlay == null)
					return;

				SmartOverlay topOverlay;
				lock (SyncRoot)
				{
					if (fOverlayStack.Contains(overlay))
						fOverlayStack.Remove(overlay);

					topOverlay = TopOverlay;
					if (topOverlay != null)
						topOverlay.OnHidden();

					CenterOverlay(overlay);
					fOverlayStack.Add(overlay);
				}
				if (!this.Bounds.Equals(overlay.RectangleToRenderer))
				{
					// When the new overlay rectangle lies inside the old panel bounds, the strip
					// that gets uncovered belongs to the canvas, so the outer renderer is
					// invalidated to repaint it.
					if (this.Bounds.Contains(overlay.RectangleToRenderer))
						fRenderer.Invalidate();
					this.Bounds = overlay.RectangleToRenderer;
				}
			
				overlay.OnShown();

				// While a canvas slide runs the panel is not shown here; the canvas OnPaint shows
				// it once the slide settles and HasOverlay is true.
				if (!Shown && !fRenderer.Sliding)
					fRenderer.ShowOverlayRenderer();
				fRenderer.Focus();
				fRenderer.UpdateMenu();
				this.Invalidate();
			}

			/// <summary>
			/// Centres by halving the free space with a right shift; for a 240-wide region and a
			/// 200-wide overlay x is 20, and an overlay 260 wide gets x = -20 &gt;&gt; 1 = -10.
			/// </summary>
			private void CenterOverlay(SmartOverlay overlay)
			{
				//center overlay.
				Point p = new Point(
					(fRenderer.VisibleRgnWidth - overlay.Width) >> 1,
					(fRenderer.VisibleRgnHeight - overlay.Height) >> 1);
				if (overlay.Location != p)
					overlay.Location = p;
			}

			/// <summary>
			/// Clears the stack without calling OnHidden on any overlay; Dispose uses it.
			/// </summary>
			internal void CloseAll()
			{
				fOverlayStack.Clear();
			}

			/// <summary>
			/// True only for the top overlay, and never while a canvas slide is running.
			/// </summary>
			internal bool IsVisible(SmartOverlay overlay)
			{
				return TopOverlay == overlay && !fRenderer.Sliding;
			}


			/// <summary>
			/// Left empty so the panel is not erased first; OnPaint fills the overlay rectangle
			/// itself.
			/// </summary>
			protected override void OnPaintBackground(PaintEventArgs e)
			{
			}

			/// <summary>
			/// Paints the top overlay into the shared back buffer, clipped to its rectangle in
			/// renderer coordinates and cleared to the canvas background colour, then blits that
			/// rectangle into this panel's client area.
			/// </summary>
			protected override void OnPaint(PaintEventArgs e)
			{
				try
				{
					SmartOverlay overlay = TopOverlay;
					if (overlay != null)
					{
						SmartGraphics g = fRenderer.BackBufferGraphics;
						g.Clip = new Region(overlay.RectangleToRenderer);
                        g.Clear(SmartDrawable.ColorScheme.CanvasBack);
						overlay.DoPaint(g, e.ClipRectangle);
						// Bounds are brought back in line with the overlay rectangle in case the
						// overlay moved or resized since the last paint.
						if (!overlay.RectangleToRenderer.Equals(this.Bounds))
							this.Bounds = overlay.RectangleToRenderer;

						// With menu items open the overlay is blitted with alpha level 200 against
						// white; otherwise it is copied directly.
						if (fRenderer.Menu.MenuItemVisible)
						{
							fRenderer.BackBuffer.BitlitToControl(this, e, this.ClientRectangle,
								overlay.RectangleToRenderer, ALPHA_BLEND_LEVEL, Color.White);
						}
						else
						{
							fRenderer.BackBuffer.BitlitToControl(this, e, this.ClientRectangle,
								overlay.RectangleToRenderer);
						}

						// The clip is reset because the same back buffer graphics is used by the
						// canvas panel's paint.
						g.ResetClip();
					}
				}
                catch (Exception ex)
                {
                    if (Logger.IsErrorEnabled)
                        Logger.Error("OnKeyDown", ex);
                }
			}

			/// <summary>
			/// While menu items are open a click only closes the menu and never reaches the
			/// overlay.
			/// </summary>
			protected override void OnMouseDown(MouseEventArgs e)
			{
				base.OnMouseDown (e);
				fRenderer.OnUserInput();

				if (fRenderer.Menu.MenuItemVisible)
				{
					fRenderer.Menu.HideMenuItem();
				}
				else
				{
					SmartOverlay overlay = TopOverlay;
					if (overlay != null)
						overlay.OnMouseDown(this, e);
				}
			}

			protected override void OnMouseUp(MouseEventArgs e)
			{
				base.OnMouseUp (e);
				fRenderer.OnUserInput();

				SmartOverlay overlay = TopOverlay;
				if (overlay != null)
				{
					overlay.OnMouseUp (this, e);
				}
			}

			protected override void OnMouseMove(MouseEventArgs e)
			{
				base.OnMouseMove (e);
				fRenderer.OnUserInput();

				SmartOverlay overlay = TopOverlay;
				if (overlay != null)
					overlay.OnMouseMove (this, e);
			}
		}

		/// <summary>
		/// Panel holding the canvas stack, the native controls of the top canvas's widgets, the
		/// indicator icons, the scroll bar and the slide animation; a slide blits two off-screen
		/// bitmaps, the previous canvas and the new one, offset by fSlidingX until it reaches 0.
		/// </summary>
		private sealed class SmartCanvasRenderer : System.Windows.Forms.Panel
		{
			/// <summary>
			/// Indicator layout: 16-pixel icons, 2 pixels from the top and starting 4 pixels from
			/// the left; the hit test treats each icon as a 16 + 8 = 24 pixel slot.
			/// </summary>
			private const int INDICATOR_TOP_MARGIN = 2;
			private const int INDICATOR_LEFT_MARGIN = 4;
			private const int INDICATOR_SPACING = 8;
			private const int INDICATOR_SIZE = 16;

			//Scroll bar
			private const int SCROLL_BAR_TOTAL_STEP = 100;
			private const int SCROLL_BAR_WIDTH = 6;

			/// <summary>
			/// fSlidingStartTime and fLastPaintTime hold Environment.TickCount values and are -1
			/// until the first slide; fSlidingX is the x offset of the new canvas image, positive
			/// when sliding in from the right (FORWARD) and negative from the left (BACK).
			/// </summary>
			private int fSlidingStartTime = -1;
			private int fSlidingX = 0;
			private int fLastPaintTime = -1;
			private bool fSliding = false;
			private Bitmap fOffScreenCurBmp = null;
			private SmartGraphics fOffScreenCurGraphics = null;
			private Bitmap fOffScreenPrevBmp = null;
			private SmartGraphics fOffScreenPrevGraphics = null;
			private SmartRenderer fRenderer;
			private ArrayList fIndicatorProviders = null;
			private SmartIndicatorChangedHandler fIndChangedHandler = null;
			private ArrayList fCanvasStack = null;		// SmartCanvasStack
			/// <summary>
			/// Painted on top of every frame, after the indicators.
			/// </summary>
			private SmartDrawable fAlwaysDrawnDrawable = null;

			//Scroll bar
			private ScrollBarControl fScrollBar = null;
			private EventHandler fChildGotFocusEventHandler = null;	//<see cref="OnChildGotFocus"/>
			/// <summary>
			/// Cleared by SwitchCanvas; the first paint after a slide settles sets it and runs the
			/// one-time work of attaching widgets and raising OnShown.
			/// </summary>
			private bool fCanvasOnShownNotified = false;	// record whether canvas notify to all widgets

			//input pannel
			private bool fIsPainting = false;	// input panel introduced repaint issue
			private bool fIsRefreshSignaled = false;
			private Point fPosMouseDown;
			/// <summary>
			/// Becomes true once the pointer has moved more than MOUSE_MOVED_THRESHHOLD from
			/// fPosMouseDown in either axis.
			/// </summary>
			private bool fMouseMoved = true;    // if mouse down is handled since last mouse down
			
			internal SmartDrawable AlwaysDrawnDrawable
			{
				get
				{
					return fAlwaysDrawnDrawable;
				}
				set
				{
					fAlwaysDrawnDrawable = value;
				}
			}

			internal bool IsPainting
			{
				get
				{
					return fIsPainting;
				}
			}

			internal bool RefreshSignaled
			{
				get
				{
					return fIsRefreshSignaled;
				}
				set
				{
					fIsRefreshSignaled = value;
				}
			}

			internal object SyncRoot
			{
				get
				{
					return fCanvasStack.SyncRoot;
				}
			}

			/// <summary>
			/// Hides Control.Size, so only calls made through this type reach it: an equal size is
			/// ignored, and any other size also grows the off-screen bitmaps; UpdateScrollBar
			/// writes base.Size to change height without touching them.
			/// </summary>
			internal new System.Drawing.Size Size
			{
				get
				{
					return base.Size;
				}
				set
				{
					if (base.Size == value)
						return;
					
					OffScreenBufferSize = base.Size = value;
				}
			}

			internal int NumOfCanvas
			{
				get
				{
					return fCanvasStack.Count;
				}
			}

			internal SmartCanvas TopCanvas
			{
				get
				{
					lock (SyncRoot)
					{
						if (NumOfCanvas > 0)
							return (SmartCanvas) fCanvasStack[NumOfCanvas-1];
						return null;
					}
				}
			}

			internal SmartCanvas SecondTopCanvas
			{
				get
				{
					lock (SyncRoot)
					{
						if (NumOfCanvas > 1)
							return (SmartCanvas) fCanvasStack[NumOfCanvas-2];
						return null;
					}
				}
			}

			/// <summary>
			/// Set at the start of SwitchCanvas and cleared by OnPaint once the offset is 0 and the
			/// final frame has been drawn.
			/// </summary>
			internal bool Sliding
			{
				get
				{
					return fSliding;
				}
				set
				{
					fSliding = value;
				}
			}

			/// <summary>
			/// Keeps the bitmaps when both dimensions already fit, otherwise rebuilds both; on
			/// devices that can rotate they are squares of the longer side, so 240x320 gives two
			/// 320x320 bitmaps that fit either orientation.
			/// </summary>
			private System.Drawing.Size OffScreenBufferSize
			{
				set
				{
					if (fOffScreenPrevBmp != null
						&& fOffScreenPrevBmp.Size.Height >= value.Height
						&& fOffScreenPrevBmp.Size.Width >= value.Width)
						return;

					DisposeOffScreenBuffer();

					if (EnvironmentEx.IsOrientationChangable)
					{
						int max = value.Width > value.Height ? value.Width : value.Height;
						fOffScreenPrevBmp = new Bitmap(max, max);
						fOffScreenCurBmp = new Bitmap(max, max);
					}
					else
					{
						fOffScreenPrevBmp = new Bitmap(value.Width, value.Height);
						fOffScreenCurBmp = new Bitmap(value.Width, value.Height);
					}
					fOffScreenCurGraphics = SmartGraphics.FromImage(fOffScreenCurBmp);
					fOffScreenPrevGraphics = SmartGraphics.FromImage(fOffScreenPrevBmp);
				}
			}
	
			internal ICollection IndicatorProviders
			{
				get
				{
					return fIndicatorProviders;
				}
			}
			
			/// <summary>
			/// The off-screen bitmaps are not created here; they appear when Size is first set in
			/// AppendToForm.
			/// </summary>
			public SmartCanvasRenderer(SmartRenderer renderer)
			{
				fRenderer = renderer;
				fSlidingX = 0;
				fSliding = false;
				fIndicatorProviders = new ArrayList();
				fIndChangedHandler = new SmartIndicatorChangedHandler(
					IndicatorChangedHandlerFunc);
				fCanvasStack = new ArrayList(10);
			}

			~SmartCanvasRenderer()
			{
				DisposeOffScreenBuffer();
			}

			/// <summary>
			/// With stack [Home, A, B], ShowCanvas pushes Home again and slides back to it, giving
			/// [Home, A, B, Home], and PopBelows leaves [Home]; with a single canvas nothing
			/// happens. The lock is re-entrant, so the nested locks in the called methods do not
			/// block.
			/// </summary>
			internal void SwithToHome()
			{
				lock (SyncRoot)
				{
					if(fCanvasStack.Count>1)
					{
						SmartCanvas homeCanvas = (SmartCanvas)fCanvasStack[0];
						this.ShowCanvas(homeCanvas,SmartCanvasSlidingMode.BACK);
						this.PopBelows();
					}
				}
			}
			internal bool IsVisible(SmartCanvas canvas)
			{
				return TopCanvas == canvas && !Sliding;
			}

			/// <summary>
			/// Reduces the stack to its bottom canvas with no slide or repaint; only the old top
			/// gets OnHidden, and only when it is not the root itself.
			/// </summary>
			internal void PopToRoot()
			{
				lock (SyncRoot)
				{
					if (fCanvasStack.Count > 0)
					{
						SmartCanvas top = TopCanvas;
						Object root = fCanvasStack[0];
						if (top != root)
							top.OnHidden();
						fCanvasStack.Clear();
						fCanvasStack.Add(root);
					}
				}
			}

			/// <summary>
			/// Keeps only the current top, so the whole history beneath it is lost.
			/// </summary>
			internal void PopBelows()
			{
				lock (SyncRoot)
				{
					if (fCanvasStack.Count > 0)
					{
						Object top = fCanvasStack[fCanvasStack.Count - 1];
						fCanvasStack.Clear();
						fCanvasStack.Add(top);
					}
				}
			}

			/// <summary>
			/// Drops the canvas directly beneath the top so a later SwitchBack skips it; with fewer
			/// than two canvases nothing changes.
			/// </summary>
			internal void PopSecond()
			{
				lock (SyncRoot)
				{
					if (fCanvasStack.Count > 1)
					{
						Object obj = fCanvasStack[fCanvasStack.Count - 2];
						fCanvasStack.Remove(obj);
					}
				}
			}

			internal void RemoveCanvas(SmartCanvas canvas)
			{
				lock (SyncRoot)
				{
					fCanvasStack.Remove(canvas);
				}
			}

			internal void PopCanvas()
			{
				lock (SyncRoot)
				{
					if (NumOfCanvas > 0)
						fCanvasStack.RemoveAt(NumOfCanvas - 1);
				}
			}

			/// <summary>
			/// Needs at least one canvas: on an empty stack the index is -1 and ArrayList.Insert
			/// throws.
			/// </summary>
			internal void InsertBelowTop(SmartCanvas canvas)
			{
				lock (SyncRoot)
				{
					fCanvasStack.Insert(NumOfCanvas - 1, canvas);
				}
			}

			/// <summary>
			/// Pushes without switching or painting; null and a repeat of the current top are
			/// ignored, but a canvas deeper in the stack can be pushed again.
			/// </summary>
			internal void PushCanvas(SmartCanvas canvas)
			{
				SmartCanvas top;
				lock (SyncRoot)
				{
					top = TopCanvas;
					if (canvas == null || top == canvas)
						return;
					if (canvas != null)
						fCanvasStack.Add(canvas);
				}
			}

			/// <summary>
			/// A screen saver on top is popped first without animation, so showing the canvas that
			/// was under it only leaves the saver; a null canvas or the current top adds nothing,
			/// and the switch runs after the lock is released.
			/// </summary>
			internal void ShowCanvas(SmartCanvas canvas, SmartCanvasSlidingMode slidingMode)
			{
				SmartCanvas oldCanvas;
				lock (SyncRoot)
				{
					oldCanvas = TopCanvas;
					if (oldCanvas == fRenderer.fScreenSaver)
					{
						SwitchBack(SmartCanvasSlidingMode.NONE);
						oldCanvas = TopCanvas;
					}
					if (canvas == null || oldCanvas == canvas)
						return;
					if (canvas != null)
						fCanvasStack.Add(canvas);
				}
				SwitchCanvas(canvas, oldCanvas, slidingMode);
			}

			/// <summary>
			/// Pops the top and switches to the canvas beneath it, all under the stack lock; with
			/// one canvas or none nothing happens.
			/// </summary>
			internal void SwitchBack(SmartCanvasSlidingMode mode)
			{
				lock (SyncRoot)
				{
					if (NumOfCanvas > 1)
					{
						SmartCanvas oldCanvas = TopCanvas;
						SmartCanvas newCanvas = SecondTopCanvas;
						PopCanvas();
						SwitchCanvas(newCanvas, oldCanvas, mode);
					}
				}
			}

			/// <summary>
			/// Each provider is added and subscribed once, so one change raises one canvas repaint.
			/// </summary>
			internal void AddIndicatorProvider(ISmartIndicatorProvider provider)
			{
				lock (fIndicatorProviders.SyncRoot)
				{
					if (!fIndicatorProviders.Contains(provider))
					{
						fIndicatorProviders.Add(provider);
						provider.IndicatorChanged += fIndChangedHandler;
					}
				}
			}

			private void IndicatorChangedHandlerFunc(ISmartIndicatorProvider provider)
			{
				fRenderer.InvalidateCanvas();
			}

			/// <summary>
			/// Each provider that shows an indicator and is not suppressed by the top canvas is
			/// drawn 24 pixels right of the last, at x = 4, 28, 52 and so on, which matches the
			/// slots used by SelectIndAt; with no top canvas none are drawn.
			/// </summary>
			private void PaintSmartIndicators(SmartGraphics g)
			{
				int tm = INDICATOR_TOP_MARGIN;
				int lm = INDICATOR_LEFT_MARGIN;
				lock (fIndicatorProviders.SyncRoot)
				{
					SmartCanvas canvas = TopCanvas;
					foreach (ISmartIndicatorProvider provider in fIndicatorProviders)
					{
						if (provider.ShowIndicator && canvas != null && !canvas.SuppressIndicator(provider))
						{
							ImageUtils.DrawImage(
								g,
								provider.IndicatorImage,lm, tm,
								INDICATOR_SIZE, INDICATOR_SIZE,
								AbstractImageResources.MASK_IMG_ATTR,
								HAlign.CENTER, VAlign.CENTER,
								false
								);
							lm += 24;
						}
					}
				}
			}

			/// <summary>
			/// Clears to white and paints only when the panel is taller than the back buffer, as
			/// happens after UpdateScrollBar extends its height; otherwise there is no erase at
			/// all.
			/// </summary>
			protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pe)
			{
				//Fix the unpainted bottom part issue
				//(except when the input panel is visble and the bottom part
				//of the application got cut off).
				if (this.Height > fRenderer.BackBufferSize.Height)
				{
					System.Drawing.Graphics g = pe.Graphics;
                    g.Clear(System.Drawing.Color.White);
					OnPaint(pe);
				}
			}

			/// <summary>
			/// When the form's width and height are the renderer's swapped, the screen has rotated:
			/// sizes are updated, any slide is cancelled, and a delayed refresh is started instead
			/// of painting. Otherwise the frame is built in the back buffer from the slide images
			/// or the top canvas, then the indicators and the always-drawn drawable are added, and
			/// the result is blitted to the clip rectangle.
			/// </summary>
			protected override void OnPaint(PaintEventArgs e)
			{
				try
				{
					// A square form cannot show a swap, so the rotation check is skipped.
					if (fRenderer.fParentForm.Height != fRenderer.fParentForm.Width)
					{
						if (fRenderer.fParentForm.Height == fRenderer.Width && 
							fRenderer.fParentForm.Width == fRenderer.Height)
						{
							//Should not call form.Refresh in the thread as
							//it is not a delegate. Refresh is a multi-thread
							//action that deadlock after refresh.
							fRenderer.OnScrnOrientationChanged();
							fSlidingX = 0;
							fSliding = false;
							// The thread waits 10 ms and calls RefreshCanvas, which on that thread
							// goes through Invoke back to the UI thread.
							new Thread(new ThreadStart(DelayedRefreshProc)).Start();

							return;
						}
					}
					fIsPainting = true;
					SmartCanvas canvas = TopCanvas;
					if (canvas == null)		// This problem may be caused by lock.
	                    return;
					SmartGraphics g = fRenderer.BackBufferGraphics;

					g.ResetClip();
					// Mid-slide the new canvas image is drawn at the offset and the previous one
					// beside it on the side it is leaving; with width 240 and fSlidingX 100 the
					// new image sits at x 100 and the previous at -140.
					if (fSlidingX != 0)
					{
						g.DrawImage(fOffScreenCurBmp, fSlidingX, 0, 
							this.ClientRectangle, GraphicsUnit.Pixel);
						if (fSlidingX > 0)
							g.DrawImage(fOffScreenPrevBmp, (fSlidingX - this.Size.Width), 0, 
								this.ClientRectangle, GraphicsUnit.Pixel);
						else
							g.DrawImage(fOffScreenPrevBmp, (fSlidingX + this.Size.Width), 0, 
								this.ClientRectangle, GraphicsUnit.Pixel);
					}
					else if (Sliding)
					{
						g.DrawImage(fOffScreenCurBmp, fSlidingX, 0, 
							this.ClientRectangle, GraphicsUnit.Pixel);
						Sliding = false;
					}
					else
					{
						// Menu indicator flickering in Landscape
						if (EnvironmentEx.IsPPC)
						{
							if (canvas.SuppressMenuInd && fRenderer.fMenu.IndicatorVisible)
							{
								fRenderer.fMenu.Hide();
							}
							else if (!canvas.SuppressMenuInd && !fRenderer.fMenu.IndicatorVisible)
							{
								fRenderer.fMenu.ShowIndicator();
							}
						}

						canvas.DoPaint(g, e.ClipRectangle);
					}

					//draw indicators
					PaintSmartIndicators(g);

					//draw always drawn drawable
					if(fAlwaysDrawnDrawable != null)
						fAlwaysDrawnDrawable.DoPaint(g, e.ClipRectangle);

					//bitblt back buffer to screen
					if (fRenderer.Menu.MenuItemVisible)
					{
						fRenderer.BackBuffer.BitlitToControl(this, e, e.ClipRectangle,
							e.ClipRectangle, ALPHA_BLEND_LEVEL, Color.White);
					}
					else
					{
						fRenderer.BackBuffer.BitlitToControl(this, e, 
							e.ClipRectangle, e.ClipRectangle);
					}

					// Runs once per switch, after the slide settles: the menu is rebuilt, the new
					// canvas's native controls are attached, it gets OnShown, any overlay is
					// shown, CanvasChanged fires, and a repaint shows the attached controls.
					if (fSlidingX == 0 && !Sliding && ! fCanvasOnShownNotified)
					{
						fCanvasOnShownNotified = true;	// set to false in figure: switch away canvas
						fRenderer.UpdateMenu();
						if(canvas.Widgets.Count>0)
						{
							AddWidget(canvas);
						}
						canvas.OnShown();
						// On OS versions below major 5 the height is set to 1 and back, which
						// forces a resize of the child controls.
						if (this.Controls.Count > 0 
							&& EnvironmentEx.OSVersion.Version.Major < 5)
						{
							int height = this.Height;
							this.Height = 1;
							this.Height = height;
						}

						if (fRenderer.HasOverlay && !canvas.SuppressOverlay)
						{
							fRenderer.ShowOverlayRenderer();
						}
						FireCanvasChanged();
						this.Invalidate();
					}
					// Keeps the animation going: each paint moves the offset and requests another
					// paint until it reaches 0.
					if (Sliding)
					{
						CalcNextSlidingPos();
						this.Invalidate();
					}

					fIsPainting = false;
					// Runs the Refresh that RefreshCanvas asked for while this paint was in
					// progress.
					if (fIsRefreshSignaled)
					{
						fIsRefreshSignaled = false;
						this.Refresh();
					}
				}
                catch (Exception ex)
                {
                    if (Logger.IsErrorEnabled)
                        Logger.Error("OnPaint", ex);
                }
			}

			private void DelayedRefreshProc()
			{
				Thread.Sleep(10);
				fRenderer.RefreshCanvas();
			}

			/// <summary>
			/// A switch is ignored while a running slide still has more than half the width to go,
			/// which for width 240 means an offset beyond 120 either way.
			/// </summary>
			private void SwitchCanvas(SmartCanvas newCanvas, SmartCanvas curCanvas, SmartCanvasSlidingMode mode)
			{
				if (!fRenderer.Focused)
					fRenderer.Focus();
				if (Sliding && Math.Abs(fSlidingX) > (this.Size.Width >> 1))
					return;
				fSliding = true;

				// OnHidden, PostHidden and PreShown each sit in their own try, so an exception in
				// one does not stop the others or the switch.
				try
				{
					if(curCanvas != null)
						curCanvas.OnHidden();
				}
                catch(Exception)
                {
                    /***
                     * When pagelistview is too long, there is a OutOfMemoryException,
                     * memory leak can be suspected.
                     */
                }
                try
                {
                    if (curCanvas != null)
						curCanvas.PostHidden(newCanvas);
				}
                catch (Exception)
                {
                    /***
                     * When pagelistview is too long, there is a OutOfMemoryException,
                     * memory leak can be suspected.
                     */
                }

                try
                {
                    newCanvas.PreShown(curCanvas);
                }
                catch (Exception)
                {
                    /***
                     * When pagelistview is too long, there is an OutOfMemoryException,
                     * memory leak can be suspected.
                     */
                }

                // The overlay panel is hidden during the switch; the paint that ends the slide
                // shows it again if there is still an overlay.
                if (fRenderer.HasOverlay)
					fRenderer.HideOverlayRenderer();

				fCanvasOnShownNotified = false;

				if (curCanvas == null)
				{
					fSlidingX = 0;
					Sliding = false;
				}
				else
				{
					// The outgoing canvas's native controls are detached now; the incoming ones
					// are attached by OnPaint once the slide settles.
					RemoveWidget(curCanvas);
					switch (mode)
					{
						case SmartCanvasSlidingMode.FORWARD:
							Sliding = true;
							fSlidingX = Size.Width;
							break;
						case SmartCanvasSlidingMode.BACK:
							Sliding = true;
							fSlidingX = -Size.Width;
							break;
						// NONE switches at once with no off-screen images drawn; an unlisted mode
						// falls through to the drawing below.
						case SmartCanvasSlidingMode.NONE:
							Sliding = false;
							fSlidingX = 0;
							fRenderer.InvalidateCanvas();
							return;
					}
					// Both canvases are rendered once into the off-screen bitmaps, and every
					// animation frame then blits these images.
					curCanvas.DoPaint(fOffScreenPrevGraphics, this.ClientRectangle);
					newCanvas.DoPaint(fOffScreenCurGraphics, this.ClientRectangle);
					// The start time fixes the deadline that CalcNextSlidingPos aims for, and the
					// same value is the first last-paint time.
					fLastPaintTime = fSlidingStartTime = Environment.TickCount;
				}
				fRenderer.InvalidateCanvas();
			}

			/// <summary>
			/// The step is chosen so the slide ends at start plus DEFAULT_SLIDING_TIME: time since
			/// the last paint times the remaining distance, divided by the time left. For example
			/// 30 ms elapsed, 120 pixels left and 90 ms left give a step of 40, so the offset
			/// becomes 80. Past the deadline the whole remaining distance is used, and no step is
			/// smaller than width / DEFAULT_MIN_SLIDING_SPEED_FACTOR.
			/// </summary>
			private void CalcNextSlidingPos()
			{
				int vel;

				int defVel = this.Width/SmartConstants.DEFAULT_MIN_SLIDING_SPEED_FACTOR;
				if (fLastPaintTime > 0)
				{
					// 0.25 sec is the sliding time
					int curTime = Environment.TickCount;
					int remainTime = (fSlidingStartTime + SmartConstants.DEFAULT_SLIDING_TIME) - curTime;

					if (remainTime <= 0)
						vel = Math.Abs(fSlidingX);
					else
						vel = ((curTime - fLastPaintTime) * Math.Abs(fSlidingX)) / remainTime;

					if (vel <= defVel)
						vel = defVel;
				}
				else
				{
					vel = defVel;
				}

				// The offset moves toward 0 from either side and is clamped at 0 rather than
				// overshooting.
				if (Sliding)
				{
					if (fSlidingX > 0)
					{
						fSlidingX -= vel;
						if (fSlidingX < 0)
							fSlidingX = 0;
					}
					else if (fSlidingX < 0)
					{
						fSlidingX += vel;
						if (fSlidingX > 0)
							fSlidingX = 0;
					}
				}

				fLastPaintTime = Environment.TickCount;
			}

			private void DisposeOffScreenBuffer()
			{
				if (fOffScreenPrevBmp != null)
				{
					fOffScreenPrevBmp.Dispose();
					fOffScreenPrevGraphics.Dispose();
				}
				if (fOffScreenCurBmp != null)
				{
					fOffScreenCurBmp.Dispose();
					fOffScreenCurGraphics.Dispose();
				}
			}

			/// <summary>
			/// Hooks the widget's native key and mouse events to the renderer so that input on them
			/// counts as user activity and an unhandled key-up reaches OnKeyUpFired. The native
			/// control's visibility is matched to the widget before it is added.
			/// </summary>
			internal void AddWidget(SmartWidget widget)
			{
				widget.Invalidate();
				widget.NativeControl.KeyDown += fRenderer.fWidgetKeyDownHandler;
				widget.NativeControl.KeyUp += fRenderer.fWidgetKeyUpHandler;
				widget.NativeControl.MouseDown += fRenderer.fWidgetMouseEventHandler;
				widget.NativeControl.MouseMove += fRenderer.fWidgetMouseEventHandler;
				widget.NativeControl.MouseUp += fRenderer.fWidgetMouseEventHandler;

				if (widget.NativeControl.Visible != widget.Visible)
					widget.NativeControl.Visible = widget.Visible;
				AddControl(widget.NativeControl);
				if (this.Controls.Count > 0 
					&& EnvironmentEx.OSVersion.Version.Major < 5)
				{
					// Force re-session to fix focus problem
					int height = this.Height;
					this.Height = height - 1;
					this.Height = height;
				}

				widget.OnAddedToRenderer();

				this.Invalidate();
			}

			/// <summary>
			/// Reverses AddWidget for a single widget: the handlers are unhooked and the native
			/// control is removed before OnRemovedFromRenderer.
			/// </summary>
			internal void RemoveWidget(SmartWidget widget)
			{
				widget.NativeControl.KeyDown -= fRenderer.fWidgetKeyDownHandler;
				widget.NativeControl.KeyUp -= fRenderer.fWidgetKeyUpHandler;
				widget.NativeControl.MouseDown -= fRenderer.fWidgetMouseEventHandler;
				widget.NativeControl.MouseMove -= fRenderer.fWidgetMouseEventHandler;
				widget.NativeControl.MouseUp -= fRenderer.fWidgetMouseEventHandler;
				RemoveControl(widget.NativeControl);

				widget.OnRemovedFromRenderer();

				this.Invalidate();
			}

			/// <summary>
			/// Detaches every widget of the outgoing canvas and then recomputes the panel height
			/// and scroll bar for what is left.
			/// </summary>
			private void RemoveWidget(SmartCanvas canvas)
			{
				foreach (SmartWidget widget in canvas.Widgets)
				{
					widget.NativeControl.KeyDown -= fRenderer.fWidgetKeyDownHandler;
					widget.NativeControl.KeyUp -= fRenderer.fWidgetKeyUpHandler;
					widget.NativeControl.MouseDown -= fRenderer.fWidgetMouseEventHandler;
					widget.NativeControl.MouseMove -= fRenderer.fWidgetMouseEventHandler;
					widget.NativeControl.MouseUp -= fRenderer.fWidgetMouseEventHandler;
					RemoveControl(widget.NativeControl);

					widget.OnRemovedFromRenderer();
				}
				
				UpdateScrollBar();

				this.Invalidate();
			}

			/// <summary>
			/// Attaches every widget of the incoming canvas, then lays them out and updates the
			/// scroll bar.
			/// </summary>
			private void AddWidget(SmartCanvas canvas)
			{
				foreach (SmartWidget widget in canvas.Widgets)
				{
					widget.Invalidate();
					widget.NativeControl.KeyDown += fRenderer.fWidgetKeyDownHandler;
					widget.NativeControl.KeyUp += fRenderer.fWidgetKeyUpHandler;
					widget.NativeControl.MouseDown += fRenderer.fWidgetMouseEventHandler;
					widget.NativeControl.MouseMove += fRenderer.fWidgetMouseEventHandler;
					widget.NativeControl.MouseUp += fRenderer.fWidgetMouseEventHandler;

					if (widget.NativeControl.Visible != widget.Visible)
						widget.NativeControl.Visible = widget.Visible;
					AddControl(widget.NativeControl);
					widget.OnAddedToRenderer();
				}

				UpdateScrollBar();

				this.Invalidate();
			}

			private void FireCanvasChanged()
			{
				if (fRenderer.fCanvasChangedHandler != null)
				{
					fRenderer.fCanvasChangedHandler(this, SmartEventArgs.Empty);
				}
			}

			/// <summary>
			/// When the input panel is enabled this is the desktop area it leaves visible;
			/// otherwise it is the top-level control's client size.
			/// </summary>
			internal Size VisibleRgnSize
			{
				get
				{
					if(fRenderer.fInputPanel != null && fRenderer.fInputPanel.Enabled)
					{
						return fRenderer.fInputPanel.VisibleDesktop.Size;
					}
					else
					{
						return TopLevelControl.ClientSize;
					}
				}
			}

			/// <summary>
			/// Created on first use with range 0 to 99 and hidden, together with the focus handler
			/// that AddControl attaches. OnParentChanged touches it when this panel is added to the
			/// renderer, so the handler exists before any widget is attached.
			/// </summary>
			internal ScrollBarControl ScrollBar
			{
				get
				{
					if (fScrollBar == null)
					{
						fScrollBar = new ScrollBarControl();
						fScrollBar.Minimum = 0;
						fScrollBar.Maximum = SCROLL_BAR_TOTAL_STEP - 1;
						fScrollBar.SmallChange = 1;
						fScrollBar.LargeChange = 5;
						fScrollBar.Value = 0;
						fScrollBar.Location = new Point(0, 0);
						fScrollBar.Hide();
						fScrollBar.ValueChanged += new System.EventHandler(OnScrollbarValueChanged);
						fChildGotFocusEventHandler = new System.EventHandler(OnChildGotFocus);
					}
					return fScrollBar;
				}
			}

			/// <summary>
			/// A failing Controls.Add is logged and the widget stays detached; the GotFocus handler
			/// is already attached.
			/// </summary>
			private void AddControl(Control control)
			{
				control.GotFocus += fChildGotFocusEventHandler;
				try
				{
					this.Controls.Add(control);
				}
				catch (Exception ex)
				{
					if (Logger.IsErrorEnabled)
						Logger.Error("Error AddControl", ex);
				}
			}

			private void RemoveControl(Control control)
			{
				control.GotFocus -= fChildGotFocusEventHandler;
				this.Controls.Remove(control);
			}

			/// <summary>
			/// Grows the panel so the lowest visible control plus the space below the menu's bottom
			/// line fits, and shows the scroll bar when the panel is taller than the visible
			/// region. LargeChange is the visible share of 100, so 300 visible out of 600 gives 50.
			/// It reads TopCanvas without a null check, so a canvas must be on the stack.
			/// </summary>
			internal void UpdateScrollBar()
			{
				lock (SyncRoot)
				{
					int width = VisibleRgnSize.Width;
					int height = VisibleRgnSize.Height;
					int whiteArea = height - fRenderer.Menu.BottomLine;
					foreach (System.Windows.Forms.Control control in this.Controls)
					{
						if (control.Visible && control.Bottom + whiteArea > height)
							height = control.Bottom + whiteArea;
					}
					if (this.Height != height)
						base.Size = new Size(width, height);

					int controlsWidth;
					if (VisibleRgnSize.Height < this.Height)
					{
						// Show scroll bar
						controlsWidth = TopCanvas.WidgetWidth - ScrollBar.Width;
						ScrollBar.Height = VisibleRgnSize.Height;
						ScrollBar.Location = new Point(VisibleRgnSize.Width - fScrollBar.Width, 0);
						ScrollBar.Value = 0;
						ScrollBar.LargeChange = (int) ((float)VisibleRgnSize.Height / (float)this.Height * SCROLL_BAR_TOTAL_STEP);
						ScrollBar.Show();
					}
					else
					{
						// Hide scroll bar
						controlsWidth = TopCanvas.WidgetWidth;
						ScrollBar.Hide();
					}

					// Update control horizontal position and width according to Align property.
					int xPos = 0;
					// Widths are capped at controlsWidth; LEFT and unlisted alignments stretch to
					// it, and with controlsWidth 200 a 120-wide widget gets xPos 40 for CENTER and
					// 80 for RIGHT, added to WIDGET_LEFT_MARGIN.
					foreach (SmartWidget control in TopCanvas.Widgets)
					{
						if (control.Width > controlsWidth)
							control.Width = controlsWidth;
						if (control.Visible)
						{
							switch (control.Align)
							{
								case HAlign.LEFT:
									control.Width = controlsWidth;
									break;
								case HAlign.CENTER:
									xPos = ((controlsWidth - control.Width) / 2 > 0 
										&& (controlsWidth - control.Width) / 2 < controlsWidth) ?
											(controlsWidth - control.Width) / 2 : 0;
									control.X = SmartView.WIDGET_LEFT_MARGIN + xPos;
									break;
								case HAlign.RIGHT:
									xPos = ((controlsWidth - control.Width) > 0 
										&& (controlsWidth - control.Width) < controlsWidth) ?
											(controlsWidth - control.Width) : 0;
									control.X = SmartView.WIDGET_LEFT_MARGIN + xPos;
									break;
								default:
									control.Width = controlsWidth;
									break;
							}
						}
					}

					// The panel goes back to the top along with the scroll value of 0 set above.
					if (this.Top != 0)
						this.Top = 0;
					fScrollBar.Invalidate();
				}
			}

			/// <summary>
			/// Closes the menu if open and, when the panel scrolls, brings the newly focused child
			/// into view.
			/// </summary>
			private void OnChildGotFocus(object o, EventArgs args)
			{
				//Hide pop up menu if exists.
				fRenderer.OnUserInput();

				if(fRenderer.Menu.MenuItemVisible)
					fRenderer.Menu.HideMenuItem();

				System.Windows.Forms.Control child = o as System.Windows.Forms.Control;
				if (ScrollBar.Visible)
				{
					if (child != null)
						UpdateScrollBarPos(child);
				}
			}

			/// <summary>
			/// Scrolls just enough to show the focused control. whiteBottmArea works out to
			/// Menu.BottomLine. For example, with a panel 600 high, value 0, BottomLine 280 and a
			/// control from 300 to 340, the offset becomes 60, the step (int)(60/600*100 + 0.5) =
			/// 10, and Top becomes -60.
			/// </summary>
			private void UpdateScrollBarPos(System.Windows.Forms.Control focused)
			{
				int controlTop = focused.Top;
				int controlBottom = focused.Bottom;
				int whiteBottmArea = VisibleRgnSize.Height - 
					(VisibleRgnSize.Height - fRenderer.Menu.BottomLine);
				int controlHeight = controlBottom - controlTop;
				int controlPos = (int) (ScrollBar.Value/(float)SCROLL_BAR_TOTAL_STEP*this.Height);

				// A control already fully inside the window changes nothing.
				if (controlTop >= controlPos 
					&& controlBottom < controlPos+whiteBottmArea)
					return;

				// A control above the window is aligned to its top, and one below it is aligned so
				// its bottom meets the window's bottom edge.
				if (controlBottom < controlPos + controlHeight)
					controlPos = controlTop;

				if (controlBottom > controlPos + whiteBottmArea)
					controlPos = controlBottom - whiteBottmArea;

				int step = (int) ((float)controlPos/(float)this.Height*SCROLL_BAR_TOTAL_STEP + 0.5);

				if (ScrollBar.Value != step)
				{
					ScrollBar.Value = step;
					ScrollBar.Invalidate();
				}

				if (this.Top != -controlPos)
					this.Top = -controlPos;
			}

			/// <summary>
			/// A scroll value becomes a pixel offset as a share of the panel height; value 10 on a
			/// 600-high panel sets Top to -60.
			/// </summary>
			private void OnScrollbarValueChanged(object sender, EventArgs args)
			{
				int controlPos = (int) (ScrollBar.Value/(float)SCROLL_BAR_TOTAL_STEP*this.Height);
				if (this.Top != -controlPos)
					this.Top = -controlPos;

				this.Invalidate();
			}

			/// <summary>
			/// The scroll bar is added to the parent rather than to this panel, so moving this
			/// panel's Top to scroll does not move it.
			/// </summary>
			protected override void OnParentChanged(EventArgs e)
			{
				// Adding scrollbar issue.
				this.Parent.Controls.Add(ScrollBar);
				ScrollBar.BringToFront();
			}

			/// <summary>
			/// The menu indicator can consume the release first, the scroll bar gets it when it
			/// falls in its region, and the top canvas receives it only when the overlay is hidden
			/// and no menu items are open.
			/// </summary>
			protected override void OnMouseUp(MouseEventArgs e)
			{
				base.OnMouseUp (e);
				fRenderer.OnUserInput();

				// double check, to see the mouse is up for menu item or scroll bar
				if (fRenderer.Menu.IndicatorVisible)
				{
					if (fRenderer.Menu.OnMouseUp(this, e))
						return;
				}
				if (fScrollBar.Visible && fScrollBar.EffectiveMouseEventRgn.Contains(e.X, e.Y))
				{
					fScrollBar.HandleMouseUp(this, e);
				}

				if (Math.Abs(fPosMouseDown.X - e.X) > SmartConstants.MOUSE_MOVED_THRESHHOLD
					|| Math.Abs(fPosMouseDown.Y - e.Y) > SmartConstants.MOUSE_MOVED_THRESHHOLD)
				{
					fMouseMoved = true;
				}

				if (!fRenderer.fOverlayRenderer.Visible
					&& !fRenderer.Menu.MenuItemVisible)
				{
					SmartCanvas canvas = TopCanvas;
					if (canvas != null)
					{
						canvas.OnMouseUp(this, e);
					}
				}
			}

			/// <summary>
			/// Records where the press began for the movement threshold. With menu items open a
			/// press only closes them; otherwise an indicator hit consumes it before the top canvas
			/// sees it.
			/// </summary>
			protected override void OnMouseDown(MouseEventArgs e)
			{
				base.OnMouseDown (e);
				fRenderer.OnUserInput();

				// double check, to see menu bar
				if (fRenderer.Menu.IndicatorVisible)
				{
					if (fRenderer.Menu.OnMouseDown(this, e))
						return;
				}
				if (fScrollBar.Visible && fScrollBar.EffectiveMouseEventRgn.Contains(e.X, e.Y))
				{
					fScrollBar.HandleMouseDown(this, e);
				}

				fMouseMoved = false;
				fPosMouseDown = new Point(e.X, e.Y);

				if (fRenderer.Menu.MenuItemVisible)
				{
					fRenderer.Menu.HideMenuItem();
				}
				else if (!fRenderer.fOverlayRenderer.Visible
					&& !fRenderer.Menu.MenuItemVisible)
				{
					if (!fMouseMoved && SelectIndAt(e.X, e.Y))
						return;

					SmartCanvas canvas = TopCanvas;
					if (canvas != null)
					{
						canvas.OnMouseDown(this, e);
					}
				}
			}

			/// <summary>
			/// Routes movement like mouse-up: menu indicator, then scroll bar, then the threshold
			/// check, then the top canvas only when no overlay or menu items are showing.
			/// </summary>
			protected override void OnMouseMove(MouseEventArgs e)
			{
				base.OnMouseMove (e);
				fRenderer.OnUserInput();

				// double check, to see menu bar
				if (fRenderer.Menu.IndicatorVisible)
				{
					if (fRenderer.Menu.OnMouseMove(this, e))
						return;
				}
				if (fScrollBar.Visible && fScrollBar.EffectiveMouseEventRgn.Contains(e.X, e.Y))
				{
					fScrollBar.HandleMouseMove(this, e);
				}

				if (Math.Abs(fPosMouseDown.X - e.X) > SmartConstants.MOUSE_MOVED_THRESHHOLD
					|| Math.Abs(fPosMouseDown.Y - e.Y) > SmartConstants.MOUSE_MOVED_THRESHHOLD)
				{
					fMouseMoved = true;
				}

				if (!fRenderer.fOverlayRenderer.Visible
					&& !fRenderer.Menu.MenuItemVisible)
				{
					SmartCanvas canvas = TopCanvas;
					if (canvas != null)
					{
						canvas.OnMouseMove(this, e);
					}
				}
			}

			/// <summary>
			/// The hit band runs from y 0 to 26 (0 + 2 + 16 + 8), and each shown, unsuppressed
			/// provider owns a 24-pixel slot from x 4; x = 30 picks the second such provider, whose
			/// slot is 28 to 51, and the first match gets OnIndicatorNoticed.
			/// </summary>
			private bool SelectIndAt(int x, int y)
			{
				int tm = 0;
				int lm = INDICATOR_LEFT_MARGIN;
				if (tm <= y && y <= tm + INDICATOR_TOP_MARGIN + INDICATOR_SIZE + INDICATOR_SPACING)
				{
					lock (fIndicatorProviders.SyncRoot)
					{
						SmartCanvas canvas = TopCanvas;
						for (int i=0; i<fIndicatorProviders.Count; ++i)
						{
							ISmartIndicatorProvider provider = (ISmartIndicatorProvider) fIndicatorProviders[i];
							if (provider.ShowIndicator && canvas != null && !canvas.SuppressIndicator(provider))
							{
								if (lm <= x && x < lm + INDICATOR_SIZE + INDICATOR_SPACING)
								{
									provider.OnIndicatorNoticed();
									return true;
								}
								lm += (INDICATOR_SIZE + INDICATOR_SPACING);
							}
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Each task class captures its arguments and exposes one EventHandler, which Invoke runs
		/// on the creator thread to replay the same call there.
		/// </summary>
		private class SwitchToHomeTask
		{
			internal readonly System.EventHandler TaskEventHandler = null;
			private SmartRenderer fRenderer = null;

			public SwitchToHomeTask(SmartRenderer renderer)
			{
				fRenderer = renderer;
				TaskEventHandler = new System.EventHandler(TaskFunc);
			}

			private void TaskFunc(object sender, System.EventArgs args)
			{
				fRenderer.SwitchToHome();
			}
		}
		private class CloseOverlayTask
		{
			internal readonly System.EventHandler TaskEventHandler = null;
			private SmartRenderer fRenderer = null;
			private SmartOverlay fOverlayToClose = null;

			public CloseOverlayTask(SmartRenderer renderer, SmartOverlay toClose)
			{
				fRenderer = renderer;
				fOverlayToClose = toClose;
				TaskEventHandler = new System.EventHandler(TaskFunc);
			}

			private void TaskFunc(object sender, System.EventArgs args)
			{
				fRenderer.CloseOverlay(fOverlayToClose);
			}
		}

		private class PopOverlayTask
		{
			internal readonly System.EventHandler TaskEventHandler = null;
			private SmartRenderer fRenderer = null;
			private SmartOverlay fOverlayToShow = null;

			public PopOverlayTask(SmartRenderer renderer, SmartOverlay toShow)
			{
				fRenderer = renderer;
				fOverlayToShow = toShow;
				TaskEventHandler = new System.EventHandler(TaskFunc);
			}

			private void TaskFunc(object sender, System.EventArgs args)
			{
				fRenderer.PopOverlay(fOverlayToShow);
			}
		}

		private class ShowCanvasTask
		{
			internal readonly System.EventHandler TaskEventHandler = null;
			private SmartRenderer fRenderer = null;
			private SmartCanvas fCanvasToShow;
			private SmartCanvasSlidingMode fSlidingMode;

			public ShowCanvasTask(SmartRenderer renderer, SmartCanvas toShow, SmartCanvasSlidingMode slidingMode)
			{
				fRenderer = renderer;
				fCanvasToShow = toShow;
				fSlidingMode = slidingMode;
				TaskEventHandler = new System.EventHandler(TaskFunc);
			}

			private void TaskFunc(object sender, System.EventArgs args)
			{
				fRenderer.ShowCanvas(fCanvasToShow, fSlidingMode);
			}
		}

		/// <summary>
		/// An empty rectangle, the default, invalidates the whole canvas panel; any other rectangle
		/// invalidates only that area.
		/// </summary>
		private class InvalidateCanvasTask
		{
			internal readonly System.EventHandler TaskEventHandler = null;
			private System.Drawing.Rectangle fInvalidateRect;
			private SmartRenderer fRenderer;

			public InvalidateCanvasTask(SmartRenderer renderer)
				: this(renderer, System.Drawing.Rectangle.Empty)
			{
			}

			public InvalidateCanvasTask(SmartRenderer renderer, System.Drawing.Rectangle rect)
			{
				fInvalidateRect = rect;
				fRenderer = renderer;
				TaskEventHandler = new System.EventHandler(TaskFunc);
			}

			private void TaskFunc(object sender, System.EventArgs args)
			{
				if (fInvalidateRect.IsEmpty)
					fRenderer.fCanvasRenderer.Invalidate();
				else
					fRenderer.fCanvasRenderer.Invalidate(fInvalidateRect);
			}
		}

		private class RefreshCanvasTask
		{
			internal readonly System.EventHandler TaskEventHandler = null;
			private SmartRenderer fRenderer;

			public RefreshCanvasTask(SmartRenderer renderer)
			{
				fRenderer = renderer;
				TaskEventHandler = new System.EventHandler(TaskFunc);
			}

			private void TaskFunc(object sender, System.EventArgs args)
			{
				fRenderer.fCanvasRenderer.Refresh();
			}
		}

		private class InvalidateOverlayTask
		{
			internal readonly System.EventHandler TaskEventHandler = null;
			private SmartRenderer fRenderer;

			public InvalidateOverlayTask(SmartRenderer renderer)
			{
				fRenderer = renderer;
				TaskEventHandler = new System.EventHandler(TaskFunc);
			}

			private void TaskFunc(object sender, System.EventArgs args)
			{
				fRenderer.fOverlayRenderer.Invalidate();
			}
		}

		private class RefreshOverlayTask
		{
			internal readonly System.EventHandler TaskEventHandler = null;
			private SmartRenderer fRenderer;

			public RefreshOverlayTask(SmartRenderer renderer)
			{
				fRenderer = renderer;
				TaskEventHandler = new System.EventHandler(TaskFunc);
			}

			private void TaskFunc(object sender, System.EventArgs args)
			{
				fRenderer.fOverlayRenderer.Refresh();
			}
		}

		/// <summary>
		/// The flag chooses between showing and hiding the overlay panel on the UI thread.
		/// </summary>
		private class OverlayTask
		{
			internal readonly System.EventHandler TaskEventHandler = null;
			private SmartRenderer fRenderer;
			private bool fVisible;

			public OverlayTask(SmartRenderer renderer, bool visible)
			{
				fRenderer = renderer;
				fVisible = visible;
				TaskEventHandler = new System.EventHandler(TaskFunc);
			}

			private void TaskFunc(object sender, System.EventArgs args)
			{
				if (fVisible)
					fRenderer.fOverlayRenderer.ShowRenderer();
				else
					fRenderer.fOverlayRenderer.HideRenderer();
			}
		}

		private class UpdateMenuTask
		{
			internal System.EventHandler TaskEventHandler = null;
			private SmartRenderer fRenderer = null;

			public UpdateMenuTask(SmartRenderer renderer)
			{
				fRenderer = renderer;
				TaskEventHandler = new System.EventHandler(TaskFunc);
			}

			private void TaskFunc(object sender, System.EventArgs args)
			{
				fRenderer.Menu.PopulateMenu(fRenderer);
			}
		}

		#region Fields
		/// <summary>
		/// ALPHA_BLEND_LEVEL is the blend level used for both panels while menu items are open;
		/// GO_BACK_HOME_DUE_TIME is how long, in ms, the home key must be held before the timer
		/// switches home.
		/// </summary>
		private const int ALPHA_BLEND_LEVEL = 200;
		private const int GO_BACK_HOME_DUE_TIME = 1200;//ms
		private static ILog Logger = LogManager.GetLogger(typeof(SmartRenderer));

		/// <summary>
		/// Created by the static field initializer; the static constructor then runs Construct on
		/// it, so INST is fully set up before first use.
		/// </summary>
		private static SmartRenderer gInstance = new SmartRenderer();

		private SmartEventHandler fVisibleRgnChangedHandler;
		/// <summary>
		/// The thread that ran Construct; InvokeNeeded compares against it to decide whether to
		/// marshal.
		/// </summary>
		private System.Threading.Thread fCreatorThread;

		private System.Drawing.Size fVisibleRgnSize;
        private const int IDLE_WAIT_PERIOD = 3000; // 3 seconds
        /// <summary>
        /// Milliseconds without input before IdlePollerFunc puts the renderer on standby; a
        /// negative value turns the check off.
        /// </summary>
        private int fIdleInterval= IDLE_WAIT_PERIOD;

		private System.Windows.Forms.Control[] fMenuCtrls = null;
		private bool fIsShown;

		// InputPanel stuff
		private InputPanelEx fInputPanel = null;

		private ScreenOrientation fScrnOrientation;
		private System.Windows.Forms.Form fParentForm;
		/// <summary>
		/// Parked until a key press arms it. bJustGoBackHome swallows the key-up that follows a
		/// switch home, and bSetTimerGoBackHomeAlready stops key repeats from restarting the
		/// countdown.
		/// </summary>
		private System.Threading.Timer fGoBackHomeTimer;
		private bool bJustGoBackHome;
		private bool bSetTimerGoBackHomeAlready;
		private ISmartMenu fMenu;
		private ISmartMenuCommandProvider fSystemMenuProvider;
		private SmartOverlayRenderer fOverlayRenderer;
		private KeyEventHandler fWidgetKeyDownHandler;
		private KeyEventHandler fWidgetKeyUpHandler;
		private MouseEventHandler fWidgetMouseEventHandler;
		private SmartCanvasRenderer fCanvasRenderer;
		private SmartEventHandler fCanvasChangedHandler;
		private SmartEventHandler fSwitchedToHomeHandler;
		private SmartEventHandler fShownHandler;
		private SmartTimerCallBack fIdlePoller;
		private int fLastInputTime;
		/// <summary>
		/// Compared against TopCanvas; when it is on top, ShowCanvas and form activation pop it
		/// first without animation.
		/// </summary>
		private ScreenSaver fScreenSaver;
		private SmartBackBuffer fSmartBuffer = null;
		private bool fDisposed = false;
		#endregion

		#region Properties
		public static SmartRenderer INST
		{
			get
			{
				return gInstance;
			}
		}
		#endregion

		static SmartRenderer()
		{
			gInstance.Construct();
		}

		/// <summary>
		/// force the static constructor run.
		/// </summary>
		public static void InitSingleton()
		{
		}
		
		/// <summary>
		/// Synchronized add and remove accessors combine handlers into the field that
		/// UpdateVisibleRgnSize invokes.
		/// </summary>
		public event SmartEventHandler VisibleRgnChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				fVisibleRgnChangedHandler = (SmartEventHandler) System.Delegate.Combine(fVisibleRgnChangedHandler, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				fVisibleRgnChangedHandler = (SmartEventHandler) System.Delegate.Remove(fVisibleRgnChangedHandler, value);
			}
		}

		/// <summary>
		/// Get current orientation.
		/// </summary>
		public ScreenOrientation ScreenOrientation
		{
			get
			{
				return fScrnOrientation;
			}
		}

		public bool IsShown
		{
			get
			{
				return fIsShown;
			}
		}

		public int VisibleRgnHeight
		{
			get
			{
				return fVisibleRgnSize.Height;
			}
		}
		
		public int VisibleRgnWidth
		{
			get
			{
				return fVisibleRgnSize.Width;
			}
		}

		public System.Drawing.Size VisibleRgnSize
		{
			get
			{
				return fVisibleRgnSize;
			}
		}

		/// <summary>
		/// Returns 0x0 when there is no buffer. The setter keeps the buffer only when it is
		/// strictly larger in both dimensions, and on rotatable devices a new buffer is a square of
		/// the longer side.
		/// </summary>
		private System.Drawing.Size BackBufferSize
		{
			get
			{
				if (fSmartBuffer != null)
					return fSmartBuffer.Size;
				else
					return new System.Drawing.Size(0, 0);
			}
			set
			{
				if (fSmartBuffer != null
					&& fSmartBuffer.Size.Height > value.Height
					&& fSmartBuffer.Size.Width > value.Width)
					return;
				DisposeBuffers();

				if (EnvironmentEx.IsOrientationChangable)
				{
					int max = value.Width > value.Height ? value.Width : value.Height;
					fSmartBuffer = new SmartBackBuffer(max, max);
				}
				else
				{
					fSmartBuffer = new SmartBackBuffer(value.Width, value.Height);
				}
			}
		}

		/// <summary>
		/// Shared by both panels' paint code, and null until AppendToForm sets the buffer size.
		/// </summary>
		internal SmartGraphics BackBufferGraphics
		{
			get
			{
				return fSmartBuffer.Graphics;
			}
		}

		internal SmartBackBuffer BackBuffer
		{
			get
			{
				return fSmartBuffer;
			}
		}

		internal bool IsDisposed
		{
			get
			{
				return fDisposed;
			}
		}

		private SmartRenderer()
		{
		}

		~SmartRenderer()
		{
			Dispose(false);	// Will be called by GC thread, no optional cleanup
		}

		/// <summary>
		/// The calling thread becomes the creator thread for all later marshalling. The go-home
		/// timer is created with a due time of int.MaxValue ms, which parks it until a key press
		/// arms it.
		/// </summary>
		private void Construct()
		{
			fScrnOrientation = ScreenOrientation.LANDSCAPE;
			fCreatorThread = System.Threading.Thread.CurrentThread;
			IntPtr handle = this.Handle; // the window exists from construction on, as on the device, so Invoke works before a form holds it
			if (EnvironmentEx.IsPPC)
			{
				fInputPanel = new InputPanelEx(this); // need Int SIP enable prop
				fInputPanel.EnabledChanged += new EventHandler(OnInputPanelEnableChanged);
			}

			fScreenSaver = new ScreenSaver();

			fVisibleRgnSize = this.Size;

			fWidgetKeyDownHandler = new KeyEventHandler(OnWidgetKeyDownFired);
			fWidgetKeyUpHandler = new KeyEventHandler(OnWidgetKeyUpFired);
			fWidgetMouseEventHandler = new MouseEventHandler(OnWidgetMouseEventFired);

			fOverlayRenderer = new SmartOverlayRenderer(this);
			fCanvasRenderer = new SmartCanvasRenderer(this);
			fMenu = new SmartMenu(this);

			//Local control location shouldn't be changed.
			fCanvasRenderer.Location = new System.Drawing.Point(0, 0);
			fOverlayRenderer.Location = new System.Drawing.Point(0, 0);
			fOverlayRenderer.Visible = false;

			KeyDown += new KeyEventHandler(OnKeyDownFired);
			KeyUp += new KeyEventHandler(OnKeyUpFired);
			
			fMenu.PreMenuShown += OnPreMenuShown;
			fMenu.PostMenuHidden += OnPostMenuHiden;
			fOverlayRenderer.PreOverlayShown += OnPreOverlayShown;
			fOverlayRenderer.PostOverlayHidden += OnPostOverlayHiden;
			fMenu.ShowIndicator();
			fIsShown = false;
			Disposed += OnDisposed;

			fGoBackHomeTimer = new System.Threading.Timer(new System.Threading.TimerCallback(GoBackHomeTimerFunc), null, int.MaxValue, int.MaxValue);
			bJustGoBackHome = false;
			bSetTimerGoBackHomeAlready = false;
		}

		/// <summary>
		/// Runs on a timer thread, so the switch is marshalled with Invoke; the flags are set
		/// afterwards so the following key-up is swallowed and the next press can arm the timer
		/// again.
		/// </summary>
		private void GoBackHomeTimerFunc(object state)
		{
            try
            {
                this.Invoke(new SwitchToHomeTask(this).TaskEventHandler);
                bJustGoBackHome = true;
                bSetTimerGoBackHomeAlready = false;
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled)
                    Logger.Error("Error while timer GoBackHomeTimerFunc", ex);
            }
		}

		/// <summary>
		/// Screen height greater than width is named LANDSCAPE here and the reverse PORTRAIT. The
		/// renderer, canvas panel and back buffer are sized to the full screen before the visible
		/// region is set from it.
		/// </summary>
		public void AppendToForm(System.Windows.Forms.Form form)
		{
			fParentForm = form;
			form.Controls.Add(this);
			int screenHeight = Brinora.Telvonex.Native.MSCore.GetSystemMetrics(Brinora.Telvonex.Native.SM.CYSCREEN);
			int screenWidth = Brinora.Telvonex.Native.MSCore.GetSystemMetrics(Brinora.Telvonex.Native.SM.CXSCREEN);
			if (screenHeight > screenWidth) //less width than height, ok
				fScrnOrientation = ScreenOrientation.LANDSCAPE;
			else
				fScrnOrientation = ScreenOrientation.PORTRAIT;
			// The chained assignment runs right to left: the renderer's Size, then the canvas
			// panel's Size, which also sizes its off-screen bitmaps, then the back buffer.
			this.BackBufferSize = fCanvasRenderer.Size = this.Size = new System.Drawing.Size(screenWidth, screenHeight);
			UpdateVisibleRgnSize(new System.Drawing.Size(screenWidth, screenHeight));

			form.KeyDown += new KeyEventHandler(OnKeyDownFired);
			form.KeyUp += new KeyEventHandler(OnKeyUpFired);
			form.Activated += new System.EventHandler(OnFormActivated);
			form.Deactivate += new System.EventHandler(OnFormDeacivated);
			form.GotFocus += new EventHandler(OnFormGotFocus);

			fIsShown = form.Visible;
		}

		/// <summary>
		/// Each cleanup step sits in one try whose errors are discarded, so a failure skips the
		/// remaining steps, but base.Dispose always runs and raises Disposed, which sets fDisposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				SmartDocControl.StopTextProcThread();

				// GoBackHomeTimer
				fGoBackHomeTimer.Dispose();

				if (fInputPanel != null)
					fInputPanel.Dispose();
				DisposeBuffers();
				fOverlayRenderer.CloseAll();
				fCanvasRenderer.Dispose();
				fOverlayRenderer.Dispose();
			}
			catch
			{
			}
			finally
			{
				base.Dispose(disposing);
			}
		}	

		/// <summary>
		/// Each refresh or invalidate helper does nothing after disposal or while the menu is busy;
		/// from another thread it uses Invoke, which waits until the UI thread has run the task.
		/// </summary>
		internal void RefreshOverlay()
		{
			if (fDisposed)
				return;
			// Ignore overlay refresh if menu is visible to make menu visible
			if (fMenu.IsBusy)
				return;
			if (!InvokeNeeded)
			{
				fOverlayRenderer.Refresh();
			}
			else
			{
				this.Invoke(new RefreshOverlayTask(this).TaskEventHandler);
			}
		}

		internal void InvalidateOverlay()
		{
			if (fDisposed)
				return;
			// Ignore overlay invalidate if menu is visible to make menu visible
			if (fMenu.IsBusy)
				return;
			if (!InvokeNeeded)
			{
				fOverlayRenderer.Invalidate();
			}
			else
			{
				this.Invoke(new InvalidateOverlayTask(this).TaskEventHandler);
			}
		}

		internal void RefreshCanvas()
		{
			if (fDisposed)
				return;
			// Ignore overlay refresh if menu is visible to make menu visible
			if (fMenu.IsBusy)
				return;
			if (!InvokeNeeded)
			{
				// A refresh requested during the canvas paint is deferred through RefreshSignaled
				// and run at the end of that paint.
				if (fCanvasRenderer.IsPainting)
					fCanvasRenderer.RefreshSignaled = true;
				else
					fCanvasRenderer.Refresh();
			}
			else
			{
				this.Invoke(new RefreshCanvasTask(this).TaskEventHandler);
			}
		}

		internal void InvalidateCanvas()
		{
			if (fDisposed)
				return;
			// Ignore overlay invalidate if menu is visible to make menu visible
			if (fMenu.IsBusy)
				return;
			if (!InvokeNeeded)
			{
				fCanvasRenderer.Invalidate();
			}
			else
			{
				this.Invoke(new InvalidateCanvasTask(this).TaskEventHandler);
			}
		}

		internal void InvalidateCanvas(Rectangle rect)
		{
			if (fDisposed)
				return;
			// Ignore overlay invalidate if menu is visible to make menu visible
			if (fMenu.IsBusy)
				return;
			if (!InvokeNeeded)
			{
				fCanvasRenderer.Invalidate(rect);
			}
			else
			{
				this.Invoke(new InvalidateCanvasTask(this, rect).TaskEventHandler);
			}
		}

		/// <summary>
		/// Checks against the thread captured in Construct rather than Control.InvokeRequired.
		/// </summary>
		internal bool InvokeNeeded
		{
			get
			{
				return System.Threading.Thread.CurrentThread != fCreatorThread;
			}
		}

		private void OnDisposed(object sender, System.EventArgs e)
		{
			fDisposed = true;
		}

		/// <summary>
		/// The buffer is disposed and a collection forced; the field still refers to the disposed
		/// buffer afterwards.
		/// </summary>
		private void DisposeBuffers()
		{
			if (fSmartBuffer != null)
			{
				fSmartBuffer.Dispose();
				GC.Collect();
			}
		}

		private void OnPostOverlayHiden(object sender, SmartEventArgs e)
		{
		}

		private void OnPreOverlayShown(object sender, SmartEventArgs e)
		{
		}

		/// <summary>
		/// Both panels are repainted after the menu closes; the overlay panel only when it is
		/// shown.
		/// </summary>
		private void OnPostMenuHiden(object sender, SmartEventArgs args)
		{
			if (fDisposed)
				return;

			// Since 'invisible' <=> 'update only' we need refresh
			// anyway.
			if (fOverlayRenderer.Shown)
				fOverlayRenderer.Invalidate();
			fCanvasRenderer.Invalidate();
		}

		/// <summary>
		/// On WM5 or later both panels are redrawn synchronously as the menu is about to show.
		/// </summary>
		private void OnPreMenuShown(object sender, SmartEventArgs args)
		{
			if (fDisposed)
				return;

			if (EnvironmentEx.IsWM5OrLater)
			{
				//Fix WM5 menu repaint issue.
				//This should be done when the menu still INVISIBLE, but now
				//it becomes VISIBLE. So may cause flickering.
				if (fOverlayRenderer.Shown)
					fOverlayRenderer.Refresh();
				fCanvasRenderer.Refresh();
			}
		}

		/// <summary>
		/// On PPC the input panel is shown and hidden once. The orientation is recomputed from the
		/// form, the renderer takes the new client size, and the back buffer grows only if it has
		/// become too small, before the canvas panel, visible region and scroll bar follow.
		/// </summary>
		private void OnScrnOrientationChanged()
		{
			if (fInputPanel != null)
				fInputPanel.InitForNewScreenSize();

			if (EnvironmentEx.IsPPC)
			{
				ShowInputPanel();
				HideInputPanel();
			}

			if (fParentForm.Height > fParentForm.Width)
				fScrnOrientation = ScreenOrientation.LANDSCAPE;
			else
				fScrnOrientation = ScreenOrientation.PORTRAIT;
			this.Size = this.TopLevelControl.ClientSize;
			if (this.BackBufferSize.Height < this.Size.Height
				|| this.BackBufferSize.Width < this.Size.Width)
				this.BackBufferSize = this.Size;
			fCanvasRenderer.Size = this.Size;
			this.UpdateVisibleRgnSize(this.Size);
			fCanvasRenderer.UpdateScrollBar();

			// clear the mass after orientation changed
			this.Refresh();
		}

		private void OnFormGotFocus(object sender, EventArgs e)
		{
			this.Focus();
		}

		/// <summary>
		/// Losing activation suspends the shared timer and hides the input panel, restoring the
		/// work area.
		/// </summary>
		private void OnFormDeacivated(object sender, System.EventArgs e)
		{
			Standby();
			fIsShown = false;

			if (fInputPanel != null)
			{
				fInputPanel.Hide();
				fInputPanel.RestoreWorkArea();
			}
		}

		/// <summary>
		/// On activation a screen saver on top is dropped without animation, OnUserInput resumes
		/// from standby, and Shown fires before IsShown becomes true.
		/// </summary>
		private void OnFormActivated(object sender, System.EventArgs e)
		{
			if (fCanvasRenderer.TopCanvas == fScreenSaver)
			{
				fCanvasRenderer.SwitchBack(SmartCanvasSlidingMode.NONE);
			}

			if (EnvironmentEx.IsPPC)
			{
				fInputPanel.InitForNewScreenSize();
			}

			OnUserInput();	// Resume from standby (if necessary)
			if (fShownHandler != null)
				fShownHandler(this, SmartEventArgs.Empty);
			fIsShown = true;
		}

		public void AddIndicatorProvider(ISmartIndicatorProvider provider)
		{
			fCanvasRenderer.AddIndicatorProvider(provider);
		}

		public void IndicatorChangedHandlerFunc(ISmartIndicatorProvider provider)
		{
			InvalidateCanvas();
		}

		internal ISmartMenuCommandProvider SystemMenuProvider
		{
			set
			{
				fSystemMenuProvider = value;
			}
		}

		internal ISmartMenu Menu
		{
			get
			{
				return fMenu;
			}
		}

		internal void UpdateMenu()
		{
			if (!InvokeNeeded)
				fMenu.PopulateMenu(this);
			else
				this.Invoke(new UpdateMenuTask(this).TaskEventHandler);
		}

		/// <summary>
		/// Commands from the top overlay replace those of the top canvas. When the canvas allows
		/// it, the system provider's commands are appended, after a separator only if the list is
		/// not empty, so two overlay commands plus three system commands give six entries.
		/// </summary>
		public SmartCommand[] MenuCmds
		{
			get
			{
				ArrayList menuCmdsList = new ArrayList();
				
				SmartOverlay overlay = TopOverlay;
				SmartCanvas  canvas  = TopCanvas;

				if (overlay != null)
				{
					menuCmdsList.AddRange(overlay.MenuCmds);
				}
				else if (canvas != null)
				{
					menuCmdsList.AddRange(canvas.MenuCmds);
				}
				
				if (fSystemMenuProvider != null && canvas != null && canvas.ShowSysMenu)
				{
					if (menuCmdsList.Count > 0)
						menuCmdsList.Add(SmartMenu.SEPERATOR);
					menuCmdsList.AddRange(fSystemMenuProvider.MenuCmds);
				}
				
				return (SmartCommand[]) menuCmdsList.ToArray(typeof(SmartCommand));
			}
		}

		internal string MenuTitle
		{
			set
			{
				fMenu.MenuTitle = value;
			}
		}

		public Brinora.Telvonex.Native.InputPanelEx InputPanel
		{
			get
			{
				return fInputPanel;
			}
		}

		public void HideInputPanel()
		{
			if(fInputPanel != null)
			{
				fInputPanel.Hide();
			}
		}

		public void ShowInputPanel()
		{
			if(fInputPanel != null)
			{
				fInputPanel.Show();
			}
		}

		//fires when inputpanel state changes
		private void OnInputPanelEnableChanged(object sender, EventArgs e)
		{
			// The renderer shrinks or grows to the area the input panel leaves visible, and the
			// scroll bar is recomputed for that height.
			this.Size = fCanvasRenderer.VisibleRgnSize;
			UpdateVisibleRgnSize(fCanvasRenderer.VisibleRgnSize);

			Refresh();
			fCanvasRenderer.UpdateScrollBar();
		}

		/// <summary>
		/// A repeat of the current size does nothing. The event reports which dimension changed,
		/// and it fires before the repaints so listeners such as the overlay panel re-centre first.
		/// </summary>
		private void UpdateVisibleRgnSize(System.Drawing.Size size)
		{
			if (fVisibleRgnSize == size)
				return;
			bool heightChanged = fVisibleRgnSize.Height != size.Height;
			bool widthChanged = fVisibleRgnSize.Width != size.Width;
			fVisibleRgnSize = size;

                if (fVisibleRgnChangedHandler != null)
                {
                    fVisibleRgnChangedHandler(this, new SmartRendererVisibleRgnChangedEventArgs(heightChanged, widthChanged));
                }
			InvalidateOverlay();
			InvalidateCanvas(this.ClientRectangle);
			this.Invalidate(this.ClientRectangle);
		}

		public event SmartEventHandler PreOverlayShown
		{
			add
			{
				fOverlayRenderer.PreOverlayShown += value;
			}
			remove
			{
				fOverlayRenderer.PreOverlayShown -= value;
			}
		}

		public event SmartEventHandler PostOverlayHidden
		{
			add
			{
				fOverlayRenderer.PostOverlayHidden += value;
			}
			remove
			{
				fOverlayRenderer.PostOverlayHidden -= value;
			}
		}

		internal SmartOverlay TopOverlay
		{
			get
			{
				return fOverlayRenderer.TopOverlay;
			}
		}

		/// <summary>
		/// Marshals onto the creator thread when needed, then lets the overlay panel move the
		/// overlay to the top.
		/// </summary>
		internal void PopOverlay(SmartOverlay overlay)
		{
			if (fDisposed)
				return;

			if (InvokeNeeded)
			{
				this.Invoke(new PopOverlayTask(this, overlay).TaskEventHandler);
				return;
			}
			fOverlayRenderer.PopOverlay(overlay);
		}

		/// <summary>
		/// Marshals onto the creator thread when needed; the overlay panel then removes the overlay
		/// and shows the one beneath, if any.
		/// </summary>
		internal void CloseOverlay(SmartOverlay overlay)
		{
			if (fDisposed)
				return;

			if (InvokeNeeded)
			{
				this.Invoke(new CloseOverlayTask(this, overlay).TaskEventHandler);
				return;
			}
			fOverlayRenderer.CloseOverlay(overlay);
		}

		internal bool IsVisible(SmartOverlay overlay)
		{
			return fOverlayRenderer.IsVisible(overlay);
		}

		/// <summary>
		/// The menu is rebuilt after the overlay panel hides, because its commands depend on
		/// whether an overlay is on top.
		/// </summary>
		private void HideOverlayRenderer()
		{
			if (fDisposed)
				return;

			if (!InvokeNeeded)
				fOverlayRenderer.HideRenderer();
			else
				this.Invoke(new OverlayTask(this, false).TaskEventHandler);

			UpdateMenu();
		}

		/// <summary>
		/// Shows the overlay panel (on the UI thread if needed) and rebuilds the menu so it carries
		/// the overlay's commands.
		/// </summary>
		private void ShowOverlayRenderer()
		{
			if (fDisposed)
				return;

			if (!InvokeNeeded)
				fOverlayRenderer.ShowRenderer();
			else
				this.Invoke(new OverlayTask(this, true).TaskEventHandler);

			UpdateMenu();
		}

		internal bool HasOverlay
		{
			get
			{
				return (TopOverlay != null);
			}
		}

		internal ISmartScrollBar ScrollBar
		{
			get
			{
				return fCanvasRenderer.ScrollBar;
			}
		}
		
		internal SmartCanvas TopCanvas
		{
			get
			{
				return fCanvasRenderer.TopCanvas;
			}
		}

		internal SmartCanvas SecondTopCanvas
		{
			get
			{
				return fCanvasRenderer.SecondTopCanvas;
			}
		}

		/// <summary>
		/// Going back needs a canvas beneath the top and no overlay panel shown.
		/// </summary>
		internal bool CanSwitchBack
		{
			get
			{
				return fCanvasRenderer.NumOfCanvas > 1 && !fOverlayRenderer.Shown;
			}
		}

		internal bool Sliding
		{
			get
			{
				return fCanvasRenderer.Sliding;
			}
		}

		internal SmartDrawable AlwaysDrawnDrawable
		{
			get
			{
				return fCanvasRenderer.AlwaysDrawnDrawable;
			}
			set
			{
				fCanvasRenderer.AlwaysDrawnDrawable = value;
			}
		}

		public event SmartEventHandler CanvasChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				fCanvasChangedHandler = (SmartEventHandler) System.Delegate.Combine(fCanvasChangedHandler, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				fCanvasChangedHandler = (SmartEventHandler) System.Delegate.Remove(fCanvasChangedHandler, value);
			}
		}

		public event SmartEventHandler SwitchedToHomeView
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				fSwitchedToHomeHandler = (SmartEventHandler) System.Delegate.Combine(fSwitchedToHomeHandler, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				fSwitchedToHomeHandler = (SmartEventHandler) System.Delegate.Remove(fSwitchedToHomeHandler, value);
			}
		}

		internal void AddWidget(SmartWidget widget)
		{
			fCanvasRenderer.AddWidget(widget);
		}

		internal void RemoveWidget(SmartWidget widget)
		{
			fCanvasRenderer.RemoveWidget(widget);
		}

		public void InsertBelowTop(SmartCanvas canvas)
		{
			if (fDisposed)
				return;
			fCanvasRenderer.InsertBelowTop(canvas);
		}

		/// <summary>
		/// SwitchedToHomeView fires even when the stack held only one canvas and no switch took
		/// place.
		/// </summary>
		public void SwitchToHome()
		{
			fCanvasRenderer.SwithToHome();
			if (this.fSwitchedToHomeHandler != null)
			{
				this.fSwitchedToHomeHandler(this, SmartEventArgs.Empty);
			}
		}

		public void PopCanvasToRoot()
		{
			fCanvasRenderer.PopToRoot();
		}

		public void PopSecondCanvas()
		{
			fCanvasRenderer.PopSecond();
		}

		public void RemoveCanvas(SmartCanvas canvas)
		{
			fCanvasRenderer.RemoveCanvas(canvas);
		}

		/// <summary>
		/// A plain ShowCanvas slides the new canvas in from the right.
		/// </summary>
		public void ShowCanvas(SmartCanvas canvas)
		{
			ShowCanvas(canvas, SmartCanvasSlidingMode.FORWARD);
		}

		public void ShowCanvas(SmartCanvas canvas, SmartCanvasSlidingMode slidingMode)
		{
			if (fDisposed)
				return;

			if (InvokeNeeded)
			{
				this.Invoke(new ShowCanvasTask(this, canvas, slidingMode).TaskEventHandler);
			}
			else
			{
				fCanvasRenderer.ShowCanvas(canvas, slidingMode);
			}
		}

		public void SwitchBack()
		{
			SwitchBack(SmartCanvasSlidingMode.BACK);
		}
		
		/// <summary>
		/// After the stack change the menu is rebuilt for the canvas now on top.
		/// </summary>
		public void SwitchBack(SmartCanvasSlidingMode mode)
		{
			if (fDisposed)
				return;

			fCanvasRenderer.SwitchBack(mode);
			UpdateMenu();
		}

		internal void UpdateScrollBar()
		{
			if (fDisposed)
				return;
			fCanvasRenderer.UpdateScrollBar();
		}

		internal bool IsVisible(SmartCanvas canvas)
		{
			return fCanvasRenderer.IsVisible(canvas);
		}

		private void PushCanvas(SmartCanvas canvas)
		{
			if (fDisposed)
				return;
			fCanvasRenderer.PushCanvas(canvas);
		}
		#region Input Methods and Idle Stack
		private void OnWidgetKeyDownFired(object o, KeyEventArgs args)
		{
			this.OnUserInput();
		}

		/// <summary>
		/// A key-up the widget left unhandled also goes through the renderer's key-up logic, such
		/// as F2 going back.
		/// </summary>
		private void OnWidgetKeyUpFired(object o, KeyEventArgs args)
		{
			this.OnUserInput();
			// Process valid key events
			if (!args.Handled)
			{
				OnKeyUpFired(o, args);
			}
		}

		private void OnWidgetMouseEventFired(object o, MouseEventArgs args)
		{
			this.OnUserInput();
		}

		public event SmartEventHandler Shown
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				fShownHandler = (SmartEventHandler) System.Delegate.Combine(fShownHandler, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				fShownHandler = (SmartEventHandler) System.Delegate.Remove(fShownHandler, value);
			}
		}

		public int IdleInterval
		{
			set
			{
				fIdleInterval = value;
			}
		}

		private SmartTimer Timer
		{
			get
			{
				return SmartTimer.INSTANCE;
			}
		}

		/// <summary>
		/// Resets the idle clock and subscribes IdlePollerFunc to the shared timer, which calls it
		/// on each tick.
		/// </summary>
		public void StartIdlePoller()
		{
			fLastInputTime = Environment.TickCount;

			fIdlePoller = new SmartTimerCallBack(IdlePollerFunc);
			Timer.Subscribe(fIdlePoller);
		}

		/// <summary>
		/// The overlay panel is brought in front of the canvas panel, and the menu controls are
		/// added last and brought to the front so they sit above both. Adding the canvas panel also
		/// runs its OnParentChanged, which adds the scroll bar.
		/// </summary>
		public void Start()
		{
			this.Controls.Add(fOverlayRenderer);
			this.Controls.Add(fCanvasRenderer);
			fOverlayRenderer.BringToFront();
			fMenuCtrls = fMenu.GetMenuCtrls();
			foreach(System.Windows.Forms.Control c in fMenuCtrls)
			{
				this.Controls.Add(c);
				c.BringToFront();
			}
			this.Refresh();
		}

		/// <summary>
		/// Repeated calls have no effect while already on standby; suspending the shared timer also
		/// stops the idle poller until Resume.
		/// </summary>
		public void Standby()
		{
			if (!fIsStandingBy)
			{
				fIsStandingBy = true;
				Timer.Suspend();
			}
		}

		public void Resume()
		{
			if (fIsStandingBy)
			{
				fIsStandingBy = false;
				Timer.Resume();
			}
		}

		/// <summary>
		/// Every key, mouse or focus event lands here, stamping the input time and leaving standby.
		/// </summary>
		internal void OnUserInput()
		{
			this.fLastInputTime = Environment.TickCount;
			if (fIsStandingBy)
				Resume();
		}

		private bool fIsStandingBy = false;

		/// <summary>
		/// With fIdleInterval 3000, the first tick more than 3000 ms after the last input puts the
		/// renderer on standby and shows the screen saver.
		/// </summary>
		private void IdlePollerFunc(SmartTimer timer)
		{
			if (fIdleInterval >= 0 && Environment.TickCount - fLastInputTime > fIdleInterval)
			{
				Standby();
				fScreenSaver.Show();	// Will close any overlays
			}
		}
		#endregion

		#region Focusable Smart Control support
		// Every key is the renderer's own input (arrows and Enter included), as on the device.
		protected override bool IsInputKey(Keys keyData)
		{
			return true;
		}

		/// <summary>
		/// This method overrids the standard focus on control logic; we
		/// would set the focus only when visible;
		/// setting focus on invisible control may have malicious effects (like visible control loosing focus)
		/// </summary>
		public new void Focus()
		{
			try
			{
				if (Visible) base.Focus();
			}
            catch(NotSupportedException ex)
            {
                // NotSupportedException is seen when the InputPanel is activated and not visible.
                if (Logger.IsErrorEnabled)
                    Logger.Error("BUG in if (Visible), dev, in Focus of SmartRenderer",ex);
            }
        }

		/// <summary>
		/// A press of F2 on a smartphone or Space on PPC arms the go-home timer once, and key-up
		/// disarms it, so only a hold of 1200 ms switches home. Any key while the screen saver
		/// shows just goes back. F9 notices the first provider showing an indicator. Keys go to the
		/// menu, then the visible overlay or the top canvas, and unhandled Up and Down move focus
		/// to the last or first non-Label child.
		/// </summary>
		internal void OnKeyDownFired(object sender, KeyEventArgs e)
		{
			bool processed = false;			
			try
			{
				if (EnvironmentEx.IsSmartPhone && e.KeyCode == Keys.F2
					|| EnvironmentEx.IsPPC && e.KeyCode == Keys.Space)
				{
					if (!this.bSetTimerGoBackHomeAlready)
					{
						this.bSetTimerGoBackHomeAlready = true;
						//Long press center key
						this.fGoBackHomeTimer.Change(GO_BACK_HOME_DUE_TIME, int.MaxValue);
					}
				}

				OnUserInput();	// Flush standby status
				if (e.KeyCode == Keys.F23) // Unknown scancode C0 09 0E 00 => F23, just ignore it...
					return;
				if (fScreenSaver.Visible)
				{
					SwitchBack();
					return;
				}

				bool menuVisible = false;
				
				/*
				 *  Please add any other keys for real function 
				 *   ondown for each Class Below
				 *   do not assume super.onXXXX will handle that.
				 */
				
				// Switchback and overlays will check for SoftKey2 and override if necessary.
				if (e.KeyCode == Keys.F9)
				{
					lock (fCanvasRenderer.IndicatorProviders.SyncRoot)
					{
						foreach (ISmartIndicatorProvider provider in fCanvasRenderer.IndicatorProviders)
						{
							if (provider.ShowIndicator)
							{
								provider.OnIndicatorNoticed();
								this.Invalidate();
								return;
							}
						}
					}
				}
				
				menuVisible = fMenu.MenuItemVisible;
				fMenu.OnKeyDown(sender, e);
				// The XOR leaves true only when the menu's visibility changed during this key;
				// focus then returns to the renderer if the menu is now open.
				menuVisible^= fMenu.MenuItemVisible;

				if (!e.Handled)
				{
					SmartOverlay overlay = this.TopOverlay;
					SmartCanvas  canvas  = this.TopCanvas;

					if (fOverlayRenderer.Visible && overlay != null)
						overlay.OnKeyDown(sender, e);
					else{
						if (canvas != null)
							canvas.OnKeyDown(sender, e);
					}
				}
				
				// Up and Down move focus only when the canvas panel has more than one child
				// control.
				if (!e.Handled && fCanvasRenderer.Controls.Count > 1)
				{
					switch (e.KeyCode)
					{
						case Keys.Up:
							for (int i = fCanvasRenderer.Controls.Count - 1; i >= 0; i--)
							{
								if (!(fCanvasRenderer.Controls[i] is Label))
								{
									fCanvasRenderer.Controls[i].Focus();
									break;
								}
							}
							break;
						case Keys.Down:
							for (int i = 0; i < fCanvasRenderer.Controls.Count; i++)
							{
								if (!(fCanvasRenderer.Controls[i] is Label))
								{
									fCanvasRenderer.Controls[i].Focus();
									break;
								}
							}
							break;
					}
				}
				
                // If menu visible state changes
                if (menuVisible)
                {
                    if (fMenu.MenuItemVisible)
                    {
                        //set focus to renderer
                        this.Focus();
                    }                 
                }
			}
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled)
                    Logger.Error("Process key event: " , ex);
                // A failing key handler marks the key as handled so it is not processed further.
                e.Handled = true;
            }
		}

		/// <summary>
		/// Key-up first parks the go-home timer again. The key-up that follows a switch home is
		/// swallowed, and an F2 the top canvas leaves unhandled switches back.
		/// </summary>
		internal void OnKeyUpFired(object sender, KeyEventArgs e)
		{
			try
			{
				this.fGoBackHomeTimer.Change(int.MaxValue, int.MaxValue);
				this.bSetTimerGoBackHomeAlready = false;

				if (bJustGoBackHome)
				{
					bJustGoBackHome = false;
					return;
				}

				OnUserInput();	// Flush standby status
				bool menuVisible = false;
				// SmartOverlayRenderer for key Event.				
				{	
					menuVisible = fMenu.MenuItemVisible;
					fMenu.OnKeyUp(sender, e);
					menuVisible^= fMenu.MenuItemVisible;

					if (!e.Handled) // overlay ok
					{
						SmartOverlay overlay = this.TopOverlay;
						SmartCanvas  canvas  = this.TopCanvas;

						if (fOverlayRenderer.Visible && overlay != null)
							overlay.OnKeyUp(sender, e);
						else
						{							
							if (canvas != null)
							{
								canvas.OnKeyUp(sender, e);
								// Pop canvas
								if (!e.Handled)
								{
									if (e.KeyCode == Keys.F2)
									{
										TopCanvas.SwitchBack();
										e.Handled = true;
									}
								}								
							}	
						}
					}
					
                    if (menuVisible)
                    {
                        if (fMenu.MenuItemVisible)
                        {
                            //set focus to renderer
                            this.Focus();
                        }
                    }
				}
				
			}
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled)
                    Logger.Error("Process key event: ",ex);
                e.Handled = true;
            }
		}

		public void CommandFired(SmartCommand command, SmartCommandEventArgs e)
		{
		}
		#endregion
	}
}
