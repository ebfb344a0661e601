/*
 * Holds fixed settings for the networking code: the protocol in use, timing values, a data size
 * limit, the layout of an offline buffer table, and the pieces used to build HTTP requests.
 */
using System;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Net
{
	public sealed class Constants
	{
		public const Protocal CurProtocal = Protocal.MoNet;

		public const int ACTIVE_SYNC_WAIT = 10000;
		public const int CONNECTION_TIME_OUT = 30000;
		/// <summary>
		/// 1048576 is 1024 × 1024.
		/// </summary>
		public const int MAX_NETWORK_DATA_LEN = 1048576;
		public const int AUTHENTICATION_TIME = 30000;
		public const int PING_TIMEOUT = 300000;
		public const int READ_INTERVAL = 100;
		/// <summary>
		/// Evaluates to 900000.
		/// </summary>
		public const int PING_PONG_INTERVAL = 15 * 60 * 1000;

		public static readonly int[] OFFLINE_BUF_KEYS = new int[1];
		/// <summary>
		/// Pairs by index with OFFLINE_BUF_DATA_TYPES, so MSGID is a string and CONTENT a byte
		/// array.
		/// </summary>
		public static readonly string[] OFFLINE_BUF_DATA_COLUMNS = new string[] { "MSGID", "CONTENT" };
		public static readonly System.Type[] OFFLINE_BUF_DATA_TYPES = new System.Type[] { Brinora.Telvonex.Util.DataTypes.STRING, Brinora.Telvonex.Util.DataTypes.BYTE_ARR };
		public const string OFFLINE_BUF_TABLE = "OFFLINE_BUF";
		
		public const string POST = "POST";
		public const string GET = "GET";
		public const string DELIM = "&";
		public const string EQUAL = "=";
		public const int WAP_TIMER_INTERVAL = 20000;
		public const int WAP_TIMER_INTERVAL_FAST = 4000;
		
		/// <summary>
		/// Private, so the class cannot be instantiated.
		/// </summary>
		private Constants()
		{
		}
	}
}
