/*
 * Hands all drawing to the delegate given at construction, which receives the panel and its paint
 * arguments.
 */
using System.Windows.Forms;

namespace Brinora.Telvonex.Smartui.CustContrl
{
    public class PainterPanel : Panel
    {
        public PainterPanel(PaintFunction function)
            : base()
        {
            fPaintFunc = function;
        }
        /// <summary>
        /// Left empty so no background is erased first; the delegate must paint the whole panel.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            fPaintFunc(this, e);
        }

        private PaintFunction fPaintFunc;
    }
}
