namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the interface of objects to be scrolled by a scrollbar
	/// </summary>
	public interface ISmartScrollable
	{
		/// <summary>
		/// the total number of units 
		/// </summary>
		int NumOfUnits { get; }
		/// <summary>
		/// the scrollbar scrolled page of the top visible unit
		/// </summary>
		int TopUnitIdx
		{
			get;set;
		}
		/// <summary>
		/// the maximally number of untis allowed to be dislayed within the canvas
		/// </summary>
		int UnitsPerScreen { get; }
		/// <summary>
		/// moving to locate the scrollable to show the next page
		/// </summary>
		void ToNextPage();
		/// <summary>
		/// moving to locate teh scrollable to show the prev page
		/// </summary>
		void ToPrevPage();
		/// <summary>
		/// scroll up by the specified number of units
		/// </summary>
		/// <param name="cUnits">the number of units the canvas will scroll up</param>
		void ScrollUp(int cUnits);
		/// <summary>
		/// scroll down by the specified number of units
		/// </summary>
		/// <param name="cUnits">the number of units the canvas will scroll down</param>
		void ScrollDown(int cUnits);
	}
}
