using System.Drawing;
using System.Windows.Forms;

namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// A line of static text on a page, in the page's colours.
	/// </summary>
	public class SmartLabel : SmartWidget
	{
		private Label fLabel;

		internal override Control NativeControl
		{
			get { return fLabel; }
		}

		public SmartLabel()
		{
			fLabel = new Label();
			fLabel.BackColor = ColorScheme.CanvasBack;
			fLabel.ForeColor = ColorScheme.CanvasFore;
		}

		protected internal override void DoPaint(SmartGraphics g, Rectangle clipRect)
		{
		}
	}
}
