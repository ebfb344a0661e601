namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the interface of the progress provider 
	/// </summary>
	public interface ISmartProgressProvider
	{
		/// <summary>
		/// triggered whenever the progress is changed
		/// </summary>
		event SmartProgressEventHandler ProgressChanged;
		/// <summary>
		/// the total steps of the operation to track
		/// </summary>
		int TotalSteps { get; }
		/// <summary>
		/// the step of current progress
		/// </summary>
		int CurStep { get; }
	}
}
