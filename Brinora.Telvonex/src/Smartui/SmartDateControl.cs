namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// The date field of the editor pages: the date picker widget under the name they use.
	/// </summary>
	public class SmartDateControl : SmartDatePicker
	{
	}
}
