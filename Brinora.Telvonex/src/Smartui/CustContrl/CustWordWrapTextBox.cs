using System.Windows.Forms;

namespace Brinora.Telvonex.Smartui.CustContrl
{
	/// <summary>
	/// A multi-line text box that wraps words, takes Enter as a new line and scrolls vertically.
	/// </summary>
	public class CustWordWrapTextBox : TextBox
	{
		public CustWordWrapTextBox()
		{
			Multiline = true;
			WordWrap = true;
			AcceptsReturn = true;
			ScrollBars = ScrollBars.Vertical;
		}
	}
}
