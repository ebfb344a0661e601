/*
 * Holds the billing component's wire constants: a route table with one MoRouteInfo for the BILLING
 * message type, and byte-backed enums for request actions, verification-code results, upgrade view
 * changes and verification results, so each code fits in a single byte. Action codes run 1 to 4,
 * with GET_MODOLLARS set apart at 50.
 */
using System;

using Brinora.Telvonex.Net;
using Brinora.Telvonex.Net.MoNet;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Billing
{
    public sealed class Constants
    {
        #region Route info definitions
        private const MessageType MSG_TYPE = MessageType.BILLING;
        private const string SERVICE_ID = "BILLING_SERVICE";
        private const string DATA_ID = "";

        public static readonly RouteInfo[] PACKETS_ROUTE_INFO = {
			new MoRouteInfo(MessageType.BILLING)
		};
        #endregion
    }

    public enum Action : byte {
		GET_PRICE = 1,
		GET_UPGRADE_VERIFICATION_CODE = 2,
		VERIFY_AND_UPGRADE = 3,
        SEND_SMS = 4,
		GET_MODOLLARS = 50,
	}

    public enum GetVerCodeResult : byte {
		OK = 0,
		TOO_FREQUENTLY = 1,
		UNKNOWN_ERROR = 2,
		LIMITTED_UPDATE = 3,
	}

    public enum UpgradeViewChanges : byte {
		PRICE = 0,
		VER_CODE_VIEW = 1,
	}

    public enum VerificationResult : byte {
		OK = 0,
		WRONG_CODE = 1,
		UNKNOWN_ERROR = 2
	}
}
