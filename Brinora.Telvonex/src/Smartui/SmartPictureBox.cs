using System.Drawing;
using System.Windows.Forms;

namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// An image on a page; it never takes the focus.
	/// </summary>
	public class SmartPictureBox : SmartWidget
	{
		private PictureBox fPictureBox;

		internal override Control NativeControl
		{
			get { return fPictureBox; }
		}

		public Image Image
		{
			get { return fPictureBox.Image; }
			set { fPictureBox.Image = value; }
		}

		public SmartPictureBox()
		{
			fPictureBox = new PictureBox();
			fPictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
		}

		protected internal override void DoPaint(SmartGraphics g, Rectangle clipRect)
		{
		}
	}
}
