/*
 * Gathers the chat component's constants and types. Its route table holds one entry that selects
 * messages by the MOCHAT message type. The UIR table is described by a name, parallel column-name
 * and column-type arrays, and a primary key given as a column index. The rest are byte-backed
 * action, message, upload, search and gender codes, plus the delegate signatures for chat events.
 */
using System;

using Brinora.Telvonex.Net;
using Brinora.Telvonex.Net.MoNet;
using Brinora.Telvonex.Component;
using Brinora.Telvonex.Component.Contact;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.MoChat
{
    public sealed class Constants
    {
        #region Route info definitions
        private const MessageType MSGTYPE = MessageType.MOCHAT;
        private const string SERVICE_ID = "CHAT_SERVICE";
        private const string DATA_ID = "";
        public static readonly RouteInfo[] PACKETS_ROUTE_INFO = {
			new MoRouteInfo(MSGTYPE)
		};
        #endregion

        public const string MOCHAT_UIR_TABLE = "MOCHAT_UIR";

        /// <summary>
        /// Parallel to MOCHAT_DATA_TYPES: both hold 13 entries, and index i names the column whose
        /// type is at index i. For example, UIRID at 0 is INT32 and HAS_PICTURE at 12 is BOOLEAN,
        /// so a new column goes into both arrays at the same position.
        /// </summary>
        public static readonly string[] MOCHAT_DATA_COLUMNS = {
            "UIRID", "ACCNT", "APPR", "PRESENCE", "NICK", "FULLNAME", "EMAIL", "ADDR", "PHONE", "HOMEPAGE", "GENDER", "BIRTHDAY", "HAS_PICTURE" };

        public static readonly Type[] MOCHAT_DATA_TYPES = {
            DataTypes.INT32, DataTypes.STRING, DataTypes.BYTE, DataTypes.BYTE, DataTypes.STRING, DataTypes.STRING, DataTypes.STRING,
            DataTypes.STRING, DataTypes.STRING, DataTypes.STRING, DataTypes.BYTE, DataTypes.STRING, DataTypes.BOOLEAN };

        // friends are kept by account name: one just asked for has no UIR ID yet
        public static readonly int[] MOCHAT_UIR_PRIMARY_KEY = { 1 };
    }
    public enum ChatMsgType : byte {
        TEXT = 0,
        FILE = 1,
        IMG = 2,
    }

    /// <summary>
    /// Members are listed out of numeric order. The taken codes are 0x00 to 0x0c and 0x1a to 0x1d,
    /// and a new code must use none of them.
    /// </summary>
    public enum Action : byte {
        NO_ACTION               = 0x00,
        SEND_MSG                = 0x01,
        DEL_FRIEND              = 0x08,
        GET_MY_FRIEND           = 0x02,
        GET_DETAIL              = 0x03,
        ADD_FRIEND              = 0x04,
	    APPROVE_FRIEND          = 0x05,
        CHANGE_UIR              = 0x0b,
        SEARCH                  = 0x0c,
        UPDATE_FRIEND           = 0x06,
        NEW_FRIEND_REQ          = 0x07,
        CHANGE_STATUS           = 0x09,
        DEL_MSG_SESSION         = 0x0a,
        SAVE_CONTACT_LIST       = 0x1a,
        RETRIEVE_CONTACT_LIST   = 0x1b,
        GET_PICTURE             = 0x1c,
        UPLOAD_PICTURE          = 0x1d
    }

    public enum UploadPictureStatus : byte {
        SUCCESS = 0x00,
        TOO_BIG = 0x01,
        OTHER_ERROR = 0x02
    }

    // fieldtype for UIR. Also used as search conditions
    public enum SearchFriendConditions : byte {
        RESERVED        = 0,
        GENDER          = 1,
        PRESENCE        = 2,
        AGE_START       = 3,
        AGE_END         = 4,
        EMAIL           = 5,
        NICK_NAME       = 6,
        FULL_NAME       = 7,
        COUNTRY_CODE    = 8,
        WITH_PICTURE_ONLY = 9
    }

    public delegate void MoChatEventHandler(MoChatComponent component);
    public delegate void MoChatContactEventHandler(MoContact contact);
    public delegate void MoChatRequestedHanlder(MoContact receipient);
    public delegate void MoChatMsgRecvedHandler(MoContact sender,
            ChatMsgType msgType, object content);
    public delegate void MoChatShowContactDetailHandler(ContactItem receipient);
    public delegate void MoChatAddOrUpdateContactHandler(LocalContact receipient,
            int iCurrentPos, int iTotal);


    public enum Gender : byte {
        UNKNOWN = 0,
        FEMALE = 1,
        MALE = 2,
    }
}
