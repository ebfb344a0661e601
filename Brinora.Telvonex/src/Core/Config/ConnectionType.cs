/*
 * Defines the two connection type names as plain string constants.
 */
namespace Brinora.Telvonex.Core.Config
{
	/// <summary>
	/// Summary description for ConnectionType.
	/// </summary>
	public sealed class ConnectionType
	{
		public const string INTERNET = "Internet";
		public const string WAP = "WAP";
	}
}
