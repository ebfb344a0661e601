/*
 * Defines the chat component's shared vocabulary: byte-backed enums for request actions, session
 * status, login and registration results, chat entry kinds, disconnect reasons and
 * verification-code refresh, plus delegate types for events that carry a session, an account or a
 * contact. DEFAULT_SESSION_TIMEOUT is a plain integer of 20, and its unit is set by the code that
 * reads it.
 */
using System;

using Brinora.Telvonex.Net;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Chat
{
    public sealed partial class Constants
    {
        public const int DEFAULT_SESSION_TIMEOUT =  20;

    }

    /// <summary>
    /// Codes run 1 to 15 with no gaps, so each action is sent as one byte.
    /// </summary>
    public enum Action : byte {
        CHAT = 1,
        GET_ONLINE_CONTACTS = 2,
        GET_OFFLINE_CONTACTS = 3,
        LOGIN = 4,
        LOGOUT = 5,
        GET_MYACCOUNTS = 6,
        ON_CONTACT_UPDATED = 7,
        ON_NOTIFICATION = 8,
        REGISTER_ACCOUNT = 9,
        ON_DISCONNECTED = 10,
        DELETE_ACCOUNT = 11,
        ADD_CONTACT = 12,
        DELETE_CONTACT = 13,
        GET_VCODE = 14,
        CONTINUE_LOGIN_WITH_VCODE = 15,
    }

    /// <summary>
    /// The explicit byte casts give ONLINE 0 and OFFLINE 1, the same values bare literals would
    /// give.
    /// </summary>
    public enum SessionStatus : byte {
        ONLINE = (byte)0,
        OFFLINE = (byte)1,
    }

    public enum LoginResult : byte {
        SUCCEED = 0,
        PWD_NOT_GIVEN = 1,
        PWD_INVALID = 2,
        UNKNOWN_ERR = 3,
        ERR_ONE_ACCOUNT_ONLY = 4,
        ERR_SYSTEM_BUSY = 5,
        ERR_NEED_VCODE = 6
    }

    public enum RegAccntResult : byte {
        SUCCEED = 0,
        PWD_INVALID = 1,
        UNKNOWN_ERR = 2,
        NO_MORE_ACCNT = 3
    }

    public enum ChatEntryType : byte {
        SYSTEM = 0,
        OUTGOING = 1,
        INCOMING = 2
    }

    public enum DisconnectedReason : byte {
        NETWORK_ERROR = 0,
        KICKED = 1
    }

    public delegate void ChatSessionEventHandler(ChatSession session);

    public delegate void ChatAccountEventHandler(ChatAccount account);
   
    public delegate void ChatContactEventHandler(ChatContact account);

    public enum VerCodeNeedRefreshType : byte {
	    NO_NEED_REFRESH = 0,
	    NEED_REFRESH = 1
    }
}
