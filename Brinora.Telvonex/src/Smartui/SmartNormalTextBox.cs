using System.Windows.Forms;

namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// A single-line text box; a password box shows '*' for each character.
	/// </summary>
	public class SmartNormalTextBox : SmartTextBox
	{
		private TextBox fTextBox;

		internal override Control NativeControl
		{
			get { return fTextBox; }
		}

		public SmartNormalTextBox() : this(false)
		{
		}

		public SmartNormalTextBox(bool password)
		{
			fTextBox = new TextBox();
			if (password) fTextBox.PasswordChar = '*';
		}
	}
}
