/*
 * Declares the file service's constants: identifiers, a path separator, and the route info for
 * file packets.
 */
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Net.MoNet;

namespace Brinora.Telvonex.Component.Files
{
	public sealed partial class Constants
	{
		// stuff for file service
		private const string SERVICE_ID = "FILE_SERVICE";
		private const string DATA_ID = ".file";
		
		// navigation
		public const string PATH_SEP = "\\";
		
		private static readonly MoRouteInfo FILE_SERVICE = new MoRouteInfo(MessageType.FILE);
		
		/// <summary>
		/// Publishes the private FILE route as a one-element array.
		/// </summary>
		public static readonly RouteInfo[] PACKETS_ROUTE_INFO = { FILE_SERVICE };
		
		private Constants()
		{
		}
	}
}
