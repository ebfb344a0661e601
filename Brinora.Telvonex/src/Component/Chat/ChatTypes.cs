/*
 * Lists the chat HTTP routing keys as parallel single-entry arrays, message type 103 with action
 * string "CHA", and byte-backed enums for chat account networks (1 to 9), contact approval states
 * (1 to 3) and contact presence (0 to 4).
 */
namespace Brinora.Telvonex.Component.Chat
{
    public sealed class ChatTypes
    {
        public static readonly int[] HTTP_MSGTYPES = {103};

        public static readonly string[] HTTP_ACTIONS = {"CHA"};
    }

    public enum AccountType : byte {
        MSN = 0x01,
        GTALK = 0x02,
        YAHOO = 0x03,
        ICQ = 0x04,
        AOL = 0x05,
        ICHAT = 0x06,
        JABBER = 0x07,
        QQ = 0x08,
        MOCHAT = 0x09,
    }
    
    // from AccntLoginStatusRes
    public enum ApproveStatus : byte {
        WAITING_APPROVAL = 0x01,
        TO_BE_APPROVED = 0x02,
        APPROVED = 0x03,
    }

    // from UpdateRosterAttrsRes
    public enum ContactPresence : byte{
        OFFLINE = 0x00,

        ONLINE = 0x01,

        AWAY = 0x02,

        BUSY = 0x03,

        SIGNING_IN = 0x04,
    }
}
