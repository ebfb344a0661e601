using System;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Organizer
{
	public sealed class Constants
	{
		#region Protocol Constants
		// ORGANIZER, not MOORG: MoPacket sends every MOORG packet as a logon to the web side
		public static readonly RouteInfo[] PACKETS_ROUTE_INFO = 
		{	new Net.MoNet.MoRouteInfo(Net.MoNet.MessageType.ORGANIZER)
		};

		public const int MAX_NUMBER_OF_EMAIL = 50;
		public const int SEARCH_RESULT_PER_PAGE = 10;
		#endregion

		#region Data Store Definitions
		public static readonly int[] EMAIL_HEADER_KEYS = {0}; // the index of MAIL_ID
		public static readonly string[] EMAIL_HEADER_DATA_COLUMNS = {
			"MAIL_ID",
			"SUBJECT",
			"SENDER_NAME",
			"SENDER_EMAIL",
			"TO",
			"CC",
			"SIZE",
			"UNREAD",
			"IMPORTANCE",
			"SENT_TIME",
			"ATTACHMENTS",
			"FOLDER_INDEX",
			"PARENT_ID"
		};
		public static readonly Type[] EMAIL_HEADER_DATA_TYPES = {
			DataTypes.STRING,
			DataTypes.STRING,
			DataTypes.STRING,
			DataTypes.STRING,
			DataTypes.STRING,
			DataTypes.STRING,
			DataTypes.INT32,
			DataTypes.BYTE,
			DataTypes.BYTE,
			DataTypes.INT32,
			DataTypes.STRING,
			DataTypes.BYTE,
			DataTypes.STRING
		};

		public static readonly int[] EMAIL_BODY_KEYS = {0};
		public static readonly string[] EMAIL_BODY_COLUMNS = {
			"KEY",
			"LENGTH",
			"OFFSET",
			"CONTENT"
		};
		public static readonly Type[] EMAIL_BODY_DATA_TYPES = {
			DataTypes.STRING,
			DataTypes.INT32,
			DataTypes.INT32,
			DataTypes.BYTE_ARR
		};

		public static readonly int[] FOLDER_KEYS = {0};
		public static readonly string[] FOLDER_COLUMNS = {
			"ENTRY_ID",
			"NAME",
			"NUM_OF_EMAIL",
			"NUM_OF_UNREAD",
			"FOLDER_INDEX",
			"PARENT_ID",
			"TYPE"
		};
		public static readonly Type[] FOLDER_DATA_TYPES = {
			DataTypes.STRING,
			DataTypes.STRING,
			DataTypes.INT32,
			DataTypes.INT32,
			DataTypes.BYTE,
			DataTypes.STRING,
			DataTypes.BYTE
		};
		#endregion

		private Constants()
		{
		}
	}
}
