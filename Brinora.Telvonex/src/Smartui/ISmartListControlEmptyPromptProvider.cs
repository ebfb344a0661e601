namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the list control empty prompt text provider
	/// </summary>
	public interface ISmartListControlEmptyPromptProvider
	{
		/// <summary>
		/// the text to prompt the list empty
		/// </summary>
		string EmptyListPrompt { get; }
	}
}
