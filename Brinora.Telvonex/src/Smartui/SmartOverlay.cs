using System.Drawing;
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Smartui
{
    public abstract class SmartOverlay : SmartDrawable, ISmartMenuCommandProvider
    {
        private const int DEFAULT_WIDTH = 120;
        private const int SCREEN_SIDE_MARGIN = 20;
        private const int DEFAULT_HEIGHT = 40;
        private bool fShown;
        private bool fHasOutstandingUpdate;
        private ScreenOrientation fCurFittedOrientation;

        public SmartOverlay()
        {
            this.fShown = false;
            this.fCurFittedOrientation = this.Renderer.ScreenOrientation;
            Height = DEFAULT_HEIGHT;
            Width = (Renderer.VisibleRgnWidth > Renderer.VisibleRgnHeight ? Renderer.VisibleRgnHeight : Renderer.VisibleRgnWidth) - DEFAULT_HEIGHT;
        }

        public void ShowAsDialog()
        {
            Show();
            if (!Renderer.InvokeNeeded) { ; }

        }
        public void Show()
        {
            Renderer.PopOverlay(this);
            fShown = true;
        }
        public void Close()
        {
            if (fShown)
                Renderer.CloseOverlay(this);
            fShown = false;
        }
        public bool IsShown { get { return fShown; } }
        public bool IsVisible { get { return Renderer.IsVisible(this); } }

        public void Invalidate() { if (IsVisible) { Renderer.InvalidateOverlay(); } }
        public void Repaint() { if (IsVisible) { Renderer.RefreshOverlay(); } }

        /// <summary>
        /// This method is called whenever the size or layout
        /// of the overlay nees to be recalculated. This is only
        /// a indication of a potential update.
        /// </summary>
        public void Refresh()
        {
            this.Update();
            this.Repaint();
        }

        protected override void OnResize()
        {
            base.OnResize();
            Update();
        }

        public void Update()
        {
            fHasOutstandingUpdate = true;
        }
        // called when the drawable wants to actually update. this method is called only before
        // the next paint occurs.
        protected virtual void DoUpdate() { fHasOutstandingUpdate = false; fCurFittedOrientation = this.Renderer.ScreenOrientation; }

        /// <summary>
        /// Paint this overlay. When an update is outstanding,
        /// or current screen orientation is not same as when
        /// the last appearance is calculated, the DoUpdate()
        /// hook is invoked before painting.
        /// </summary>
        protected internal sealed override void DoPaint(SmartGraphics g, Rectangle clipRect)
        {
            if (fHasOutstandingUpdate || (fCurFittedOrientation != this.Renderer.ScreenOrientation))
            {
                DoUpdate();
            }

            PaintOverlay(g, clipRect);


        }

        // called when the overlay content is to be painted.
        protected virtual void PaintOverlay(SmartGraphics g, Rectangle clipRect) { }


        protected static readonly Font Font = AbstractImageResources.DEFAULT_DLG_FONT;
        protected static readonly int FontHeight = AbstractImageResources.DEFAULT_DLG_FONT_HEIGHT;
    }
}
