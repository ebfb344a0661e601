namespace Brinora.Telvonex.Smartui.CustContrl
{
	/// <summary>
	/// The filter of the InputBox control
	/// </summary>
	public interface ITextBoxInputFilter
	{
		/// <summary>
		/// whether the specified char should be filered or not
		/// </summary>
		bool Filtered(char c);
	}	
}
