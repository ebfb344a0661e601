namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// enum of the message box style
	/// </summary>
	public enum SmartMsgBoxStyle : byte
	{
		/// <summary>
		/// no button 
		/// </summary>
		NONE = 0,
		/// <summary>
		/// YES button
		/// </summary>
		YES = 1,
		/// <summary>
		/// NO button
		/// </summary>
		NO = 4,		
		/// <summary>
		/// OK button
		/// </summary>
		OK = 8,		
		/// <summary>
		/// CANCEL button
		/// </summary>
		CANCEL = 16,
		/// <summary>
		/// YESTOALL button
		/// </summary>
		YESTOALL = 32,		
		/// <summary>
		/// NOTOALL button
		/// </summary>
		NOTOALL = 64,
		/// <summary>
		/// OPEN button (its box installs its own commands)
		/// </summary>
		OPEN = 2,
		YES_NO = YES | NO,
		OPEN_CANCEL = OPEN | CANCEL,
		BUTTON_CANCEL = CANCEL,
		BUTTON_NONE = NONE,
	}
}
