/*
 * Shows a progress box whose message text pulses in color while it is visible and which, when
 * given a progress provider, draws a thin bar under the text. The static Progress factories choose
 * a Cancel button or no button. The provider's ProgressChanged event triggers throttled repaints.
 * The shared SmartDrawable timer drives the text glow; the box subscribes to it on OnShown and
 * unsubscribes on OnHidden or finalization. MeasureContentHeight and PaintContent both check
 * whether a provider is set, so the bar's height is reserved only when the bar is drawn.
 */
using System;
using System.Drawing;

namespace Brinora.Telvonex.Smartui
{
	public class SmartProgressMsgBox : SmartMsgBox
	{
        public static SmartProgressMsgBox Progress(string message)
        {
            return Progress(message, null, true);
        }
        public static SmartProgressMsgBox Progress(string message, ISmartProgressProvider progressProvider)
        {
            return Progress(message, progressProvider, true);
        }
		public static SmartProgressMsgBox Progress(string message, bool cancellable)
		{
            return Progress(message, null, cancellable);
		}
        /// <summary>
        /// Every factory ends here. When cancellable is true the box gets BUTTON_CANCEL, otherwise
        /// BUTTON_NONE, and a null provider means no bar is drawn.
        /// </summary>
        public static SmartProgressMsgBox Progress(string message, ISmartProgressProvider progressProvider, bool cancellable)
        {
            if (cancellable)
                return new SmartProgressMsgBox(message, SmartMsgBoxStyle.BUTTON_CANCEL,
                    progressProvider);
            else
                return new SmartProgressMsgBox(message, SmartMsgBoxStyle.BUTTON_NONE,
                    progressProvider);
        }
		
        public ISmartProgressProvider ProgressProvider
        {
            // Hooks the box onto the new provider's ProgressChanged, then calls Update and
            // Invalidate so the box redraws with or without the bar.
            set
            {
                if (fProgressProvider != null)
                {
                    fProgressProvider.ProgressChanged -=
                        new SmartProgressEventHandler(OnProgressChanged);
                }
                fProgressProvider = value;
                if (fProgressProvider != null)
                {
                    fProgressProvider.ProgressChanged +=
                        new SmartProgressEventHandler(OnProgressChanged);
                }
                Update();
                Invalidate();
            }
            get { return fProgressProvider; }
        }
		
        /// <summary>
        /// The title text comes from the PROGRESS string resource. The glower starts from the
        /// progress box foreground color and swings. The callback delegate is kept in a field so
        /// the same instance can later be unsubscribed from the timer.
        /// </summary>
        public SmartProgressMsgBox(Image titleImage, string text, SmartMsgBoxStyle style,
            ISmartProgressProvider provider)
            : base(StringResources.INST.Get("PROGRESS"), titleImage,
            text, style)
        {
            fOrigText = text;
            fTextColorGlower = new Util.ColorGlower(SmartDrawable.ColorScheme.PrgrsBoxFore,
                Util.ColorGlower.Mode.SWING);
            fTimerCallback = new SmartTimerCallBack(TimerCallbackFunc);
            // Assigned through the property rather than the field, so the provider's event is
            // already hooked up when construction ends.
            ProgressProvider = provider;
        }
        public SmartProgressMsgBox(string text, SmartMsgBoxStyle style, ISmartProgressProvider provider)
            : this(null, text, style, provider)
        {
        }
		
        ~SmartProgressMsgBox()
        {
            SmartDrawable.Timer.Unsubscribe(fTimerCallback);
        }
		
        /// <summary>
        /// Adds PROGRESS_BAR_HEIGHT (3 px) to the base content height only when a provider exists,
        /// which matches the bar that PaintContent draws.
        /// </summary>
        protected override int MeasureContentHeight(int width)
        {
            if (fProgressProvider != null)
                return base.MeasureContentHeight(width) + PROGRESS_BAR_HEIGHT;
            else
                return base.MeasureContentHeight(width);
        }
		
        protected override void PaintContent(SmartGraphics g, Rectangle clipRect)
        {
            base.PaintContent(g, clipRect);
			
            int x = ContentRegion.X; 
            int y = ContentRegion.Y; 
            int w = ContentRegion.Width;
            int h = ContentRegion.Height;
			
            Brush tb;
            if (fProgressProvider != null)
            {
                tb = new SolidBrush(SmartDrawable.ColorScheme.PrgsBarBack);
                // The background strip spans the full width at the bottom of the content region,
                // raised by one pixel. For example, with Y=10 and Height=50 it covers rows 56 to
                // 58.
                g.FillRectangle(tb, x, y + h - PROGRESS_BAR_HEIGHT - 1, w,
                    PROGRESS_BAR_HEIGHT);
                tb.Dispose();
                // The filled part is drawn only for a positive step. Its width uses integer
                // division, so w=200, CurStep=3 and TotalSteps=8 give 600/8 = 75 px.
                if (fProgressProvider.CurStep > 0)
                {
                    tb = new SolidBrush(SmartDrawable.ColorScheme.PrgsBarFore);
                    g.FillRectangle(tb, x, y + h - PROGRESS_BAR_HEIGHT - 1,
                        w * fProgressProvider.CurStep / fProgressProvider.TotalSteps,
                                    PROGRESS_BAR_HEIGHT);
                    tb.Dispose();
                }
            }
			
        }

        protected internal override void OnShown()
        {
            base.OnShown();
            // The glow runs only while the box is shown; OnHidden removes the same delegate.
            SmartDrawable.Timer.Subscribe(fTimerCallback);
            if (fProgressProvider != null)
            {
                fProgressProvider.ProgressChanged -=
                    new SmartProgressEventHandler(OnProgressChanged);
                fProgressProvider.ProgressChanged +=
                    new SmartProgressEventHandler(OnProgressChanged);
            }
        }

        protected internal override void OnHidden()
        {
            base.OnHidden();
            SmartDrawable.Timer.Unsubscribe(fTimerCallback);
            if (fProgressProvider != null)
            {
                fProgressProvider.ProgressChanged -=
                    new SmartProgressEventHandler(OnProgressChanged);
            }
        }

        /// <summary>
        /// Throttles repaints to about 40 per run. Below 40 total steps, every change repaints.
        /// Otherwise only steps divisible by TotalSteps/40+1 repaint, so TotalSteps=100 gives a
        /// stride of 3 and repaints at steps 0, 3, ..., 99.
        /// </summary>
        private void OnProgressChanged(ISmartProgressProvider provider,
            SmartEventArgs args)
        {
            if (provider.TotalSteps < 40)
            {
                Repaint();
            }
            else
            {
                if (provider.CurStep % (provider.TotalSteps / 40 + 1) == 0)
                {
                    Repaint();
                }
            }
        }

        private void TimerCallbackFunc(SmartTimer timer)
        {
            if (IsVisible)
            {
                // getNextGlow is called twice per tick and only the second color is applied, so
                // the text moves two glow steps on each timer tick.
                fTextColorGlower.getNextGlow();
                TextColor = fTextColorGlower.getNextGlow();
                timer.UpdateOverlay = true;
            }
        }

        private const int PROGRESS_BAR_HEIGHT = 3;
        private Util.ColorGlower fTextColorGlower;
        private SmartTimerCallBack fTimerCallback;
        private string fOrigText;
        private ISmartProgressProvider fProgressProvider;
	}
}
