using System.Drawing;
using System.Windows.Forms;

namespace Brinora.Telvonex.Smartui
{
	public class SmartCheckBox : SmartWidget
	{
		#region member variables

		private CheckBox fCheckBox;

		#endregion

		#region implementation of SmartWidget

		internal override Control NativeControl => fCheckBox;

	    #endregion

		#region operatoins

		public bool Checked {
			get => fCheckBox.Checked;
		    set => fCheckBox.Checked = value;
		}

	    #endregion

		#region creation

		public SmartCheckBox() : base() {
			fCheckBox = new CheckBox();
		}
		#endregion

		protected internal override void DoPaint(SmartGraphics g, Rectangle clipRect) { }

	}
}
