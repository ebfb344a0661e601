using System;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Email
{
	/// <summary>
	/// Constants used by Email component
	/// </summary>
	public sealed class Constants
	{
		#region Protocol Constants
		// Protocol Constants
		private const Net.MoNet.MessageType MSG_TYPE = Net.MoNet.MessageType.EMAIL;	// used for packet version table in moprotocol-ver.sis
		private const string SERVICE_ID = "EMAIL_SERVICE";	// must be the same as UrlID field in moprotocol-ver.sis

		public static readonly RouteInfo[] PACKETS_ROUTE_INFO = 
		{	new Net.MoNet.MoRouteInfo(Net.MoNet.MessageType.EMAIL)
		};

		// These strings data filename extensions 
		private const string DATA_ID = ".mail";
		public const int MAX_NUMBER_OF_EMAIL = 50;
		public const int MIN_NUMBER_OF_EMAIL = 10;
		#endregion

		#region Data Store Definitions

		// Data store table definitions
		public const string ACCNT_TABLE_NAME = "EMAIL_ACC";
		public const string EMAIL_HEADER_TABLE_NAME = "EMAIL_MAIL";
		public const string EMAIL_BODY_TABLE_NAME = "EMAIL_BODY";

		// available texts for account status, order must be the same as it is in code
		public static readonly string[] ACCNT_STATUS_TEXT = 
		{	StringResources.INSTANCE.Get("STATUS_OK"), 
			StringResources.INSTANCE.Get("EMAIL_SERVER_NOT_REACHABLE"), 
			StringResources.INSTANCE.Get("LOGIN_FAILED"),
			StringResources.INSTANCE.Get("WAITING_FOR_VERIFICATION"),
			StringResources.INSTANCE.Get("CANNOT_DETECT_EMAIL_SETTINGS"),
			StringResources.INSTANCE.Get("ONLY_ONE_EMAIL_ACCOUNT")
		};

		// available texts for email server types, order must be the same as it is in code
		public static readonly string[] SERVER_TYPE_TEXT = 
		{
			StringResources.INSTANCE.Get("POP3"), 
			StringResources.INSTANCE.Get("IMAP"),
			StringResources.INSTANCE.Get("SPOP3"), 
			StringResources.INSTANCE.Get("SIMAP")
		};
		// available texts for email status, order must be the same as it is in code
		public static readonly string[] EMAIL_STATUS_TEXT = 
		{ 	StringResources.INSTANCE.Get("UNREAD"),
			StringResources.INSTANCE.Get("READ"),
			StringResources.INSTANCE.Get("REPLIED"),
			StringResources.INSTANCE.Get("DELIVERED"),
			StringResources.INSTANCE.Get("DRAFT"),
			StringResources.INSTANCE.Get("SENT"),
			StringResources.INSTANCE.Get("RETRIEVE_ATTACHMENT_ERROR"),
			StringResources.INSTANCE.Get("RETRIEVE_ORGIGINAL_ERROR"),
			StringResources.INSTANCE.Get("SEND_ERROR")
		};
		// key idx for LSMSComponentAccount table
		public static readonly int[] ACC_KEYS = {0};
		// column names for LSMSComponentAccount table
		public static readonly string[] ACC_DATA_COLUMNS = {
			"EMAIL_ADDR", // OWN ID, FIX LENGTH
			"SERVER_TYPE", //INET.POP3=0, INET.IMAP=1 , SYMB.POP3=2, SYMB. IMAP=3
			"SERVER_ADDR", // SERVER ADDRESS
			"USER_NAME",
			"PASSWORD",
			"STATUS" // last access status reported by server
		};
		// column data types for LSMSComponentAccount table
		public static readonly Type[] ACC_DATA_TYPES= { 
			DataTypes.STRING, 
			DataTypes.BYTE,
			DataTypes.STRING, 
			DataTypes.STRING, 
			DataTypes.STRING,
			DataTypes.BYTE
		};
		// key idx for LSMSComponentMsg table
		// this will effect the all of method GetMsg of ODS, please carefullt work on this one
		public static readonly int[] EMAIL_HEADER_KEYS = {1}; // the index of MSG_ID
		// column names for LSMSComponentMsg table
		public static readonly string[] EMAIL_HEADER_DATA_COLUMNS = {
			"MAILBOX", 	// FIELD MAILBOX
			"MSGID", 	// FIELD MSGID
			"SUBJECT", 	// FIELD SUBJECT
			"DATE", 	// FIELD DATE
			"PRIORITY", 	// FIELD PRIORITY
			"FROM", 	// FIELD FROM
			"REPLY_TO", 	// FIELD REPLY_TO	
			"TO_ACCNTS", 	// FIELD TO_ACCNTS	
			"CC_ACCNTS", 	// FIELD CC_ACCNTS	
			"BCC_ACCNTS", 	// FIELD BCC_ACCNTS	
			"ATTACHMENT", 	// FIELD ATTACHMENT	
		};
		// column data types for LSMSComponentMsg table
		public static readonly Type[] EMAIL_HEADER_DATA_TYPES 
			 = { DataTypes.STRING, 
			 DataTypes.STRING, 
			 DataTypes.STRING, 
			 DataTypes.INT32, 
			 DataTypes.BYTE,
			 DataTypes.BYTE_ARR,
			 DataTypes.BYTE_ARR, 
			 DataTypes.BYTE_ARR,
			 DataTypes.BYTE_ARR,
			 DataTypes.BYTE_ARR,
			 DataTypes.BYTE_ARR
			 
		};
		
		// key indexes for LSMSComponentBinary table
		public static readonly int[] EMAIL_BODY_KEYS = {0}; // !!! key for is the first field 
		// column name for LSMSComponentBinary table
		public static readonly string[] EMAIL_BODY_COLUMNS = {
			"KEY", // FIELD KEY
			"LENGTH", // FIELD SIZE
			"OFFSET", // FIELD OFFSET
			"CONTENT" // FIELD CONTENT IN BASE64
		};
		// column data types for LSMSComponentBinary table
		public static readonly Type[] EMAIL_BODY_DATA_TYPES = {
			DataTypes.STRING,
			DataTypes.INT32,
			DataTypes.INT32,
			DataTypes.BYTE_ARR
		};
		#endregion

		private Constants()
		{
		}
	}
}
