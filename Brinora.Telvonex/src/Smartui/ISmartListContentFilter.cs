namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the interface of the list entry content filter
	/// </summary>
	public interface ISmartListContentFilter
	{
		/// <summary>
		/// whether the speicified list entry should be fileterd or not
		/// </summary>
		/// <remarks>
		/// this method is to be called when the content is requested from a provider and changed 
		/// because of the filter
		/// </remarks>
		bool IsFiltered(ISmartListEntry entry);
	}
}
