using System.Drawing;
using System.Windows.Forms;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Smartui.CustContrl;

namespace Brinora.Telvonex.Smartui {
    public class SmartLineWidget : SmartWidget {

        private LineControl fNativeControl;

        internal override Control NativeControl {
            get { return fNativeControl; }
        }

        protected internal override void DoPaint(SmartGraphics g, Rectangle clipRect) {
           //DO NOTHING
        }

        public SmartLineWidget(Color color, int thickness): base() {
            fNativeControl = new LineControl(color, thickness);            
        }
    }
}
