namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the order according which the list entries are sorted
	/// </summary>
	public enum SmartListSortOrder
	{
		/// <summary>
		/// ascending order
		/// </summary>
		ASC = 0,
		/// <summary>
		/// descending order
		/// </summary>
		DESC = 1, 
		/// <summary>
		/// not sorted
		/// </summary>
		NONE = 2, 
	}
}
