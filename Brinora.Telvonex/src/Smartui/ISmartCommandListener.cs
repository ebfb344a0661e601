namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the listener interface of the class SmartCommand
	/// </summary>
	public interface ISmartCommandListener
	{
		/// <summary>
		/// the listeners of the command should implement this method
		/// </summary>
		/// <param name="command">the commands which is designated as the source of the event</param>
		/// <param name="e">the argument of the command event, with sender and condition emebedded</param>
		void CommandFired(SmartCommand command, SmartCommandEventArgs e);
	}
}
