/*
 * Holds the call-back component's route table, with one MoRouteInfo for the MOCALLBACK message
 * type, and the layout of the MOTALK_RECORD table. The column-name and column-type arrays are
 * parallel, three entries each, so CALLED_NUMBER and CALLED_NAME are strings and START_CALL_TIME
 * is a 32-bit integer.
 */
using System;

using Brinora.Telvonex.Net;
using Brinora.Telvonex.Net.MoNet;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.MoTalk
{
    public sealed class Constants
    {
        #region Route info definitions
        public const string MOTALK_RECORD_TABLE_NAME = "MOTALK_RECORD";

        private const MessageType MSG_TYPE = MessageType.MOCALLBACK;
        private const string SERVICE_ID = "MOCALBACK_SERVICE";
        private const string DATA_ID = "";

        public static readonly RouteInfo[] PACKETS_ROUTE_INFO = {
			new MoRouteInfo(MessageType.MOCALLBACK)
		};
        
        public static readonly int[] MOTALK_RECORD_KEYS = {
            0, 2
        };

        public static readonly string[] MOTALK_RECORD_COLUMNS = {
            "CALLED_NUMBER", "CALLED_NAME", "START_CALL_TIME"
        };

        public static readonly Type[] MOTALK_RECORD_TYPES = {
            DataTypes.STRING, DataTypes.STRING, DataTypes.INT32
        };
        #endregion
    }
}
