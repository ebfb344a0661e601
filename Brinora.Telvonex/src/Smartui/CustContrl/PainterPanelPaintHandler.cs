namespace Brinora.Telvonex.Smartui.CustContrl
{
	using System.Windows.Forms;

	/// <summary>
	/// the delegate of the paint handler
	/// </summary>
	public delegate void PaintFunction(PainterPanel panel, PaintEventArgs e);
}
