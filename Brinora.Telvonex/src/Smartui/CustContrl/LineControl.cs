/*
 * Panel that paints a solid bar of fixed colour and thickness across its full width, centred
 * vertically; the brush is created once in the constructor and released in Dispose.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Brinora.Telvonex.Smartui.CustContrl
{
	/// <summary>
	/// Summary description for LineControl.
	/// </summary>
	public class LineControl : Panel {
		private readonly Brush fBrush;
		private readonly int fThickness;

		public LineControl(Color color, int thickness) : base() {
			fBrush = new SolidBrush(color);
			fThickness = thickness;
		}
		
		#region overriden methods
		protected override void Dispose(bool disposing) {
			base.Dispose (disposing);
			if(disposing)fBrush.Dispose();
		}
		#endregion
		#region Event handlers

		protected override void OnPaint(PaintEventArgs e) {
			Graphics g = e.Graphics;
			{
				// The top edge is half the spare height, by shifting right once: Height 9 and
				// thickness 3 give 3.
				g.FillRectangle(fBrush, 0, (this.Height - fThickness) >>1, this.Width, fThickness);
			}
		}
		#endregion
	}
}
