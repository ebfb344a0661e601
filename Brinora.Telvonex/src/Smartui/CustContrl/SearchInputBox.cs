using System.Windows.Forms;

namespace Brinora.Telvonex.Smartui.CustContrl
{
	/// <summary>
	/// The one-line box in which the list views take the text to search for.
	/// </summary>
	public class SearchInputBox : TextBox
	{
		public SearchInputBox()
		{
			BorderStyle = BorderStyle.FixedSingle;
		}
	}
}
