namespace Brinora.Telvonex.Smartui
{
	using System.Drawing;

	/// <summary>
	///  The indicator provider
	/// </summary>
	public interface ISmartIndicatorProvider
	{
		/// <summary>
		/// triggered whenever the indicator state is changed
		/// </summary>
		event SmartIndicatorChangedHandler IndicatorChanged;
		/// <summary>
		/// whether the indicator should be raised
		/// </summary>
		bool ShowIndicator { get; }
		/// <summary>
		/// the image of the indicator
		/// </summary>
		Image IndicatorImage { get; }
		/// <summary>
		/// the event to ack the indicator is noticed, to extinguish the indicator fore example.
		/// </summary>
		void OnIndicatorNoticed();
	}
}
