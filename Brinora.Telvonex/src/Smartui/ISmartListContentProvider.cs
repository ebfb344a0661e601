namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the interface of a the list content provider to be set to a SmartListCanvas
	/// </summary>
	public interface ISmartListContentProvider
	{
		/// <summary>
		/// get the a sorted entries satisfying the specified search parameter 
		/// </summary>
		/// <param name="obj">the search parameter</param>
		/// <returns>an array of list entries that satified the given query parameter</returns>
		ISmartListEntry[] GetEntries(object obj);
	}
}
