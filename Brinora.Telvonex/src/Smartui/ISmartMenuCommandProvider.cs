namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the command provider interface to provider the menu commands
	/// </summary>
	public interface ISmartMenuCommandProvider
	{
		/// <summary>
		/// returns the commands to be set to a menu, sorted by the priority
		/// descreasingly
		/// </summary>
		SmartCommand[] MenuCmds { get; }
	}
}
