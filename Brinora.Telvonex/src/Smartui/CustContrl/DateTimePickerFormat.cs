namespace Brinora.Telvonex.Smartui.CustContrl
{
	/// <summary>
	/// the format of DateTimePicker
	/// </summary>
	public enum DateTimePickerFormat
	{
		/// <summary>
		/// long format
		/// </summary>
		Long = 0,
		/// <summary>
		/// short format
		/// </summary>
		Short = 1,
	}
}
