/*
 * Declares the chat contracts: UIRFieldType codes name record fields, IChatRequestProcessor is the
 * set of operations chat views call to log in and out, fetch, add, delete, approve or refresh
 * contacts and send messages, and IChatUIR is a storable, comparable chat record with type, ID,
 * nick and presence. ToStream takes the target stream plus an array of field codes, and
 * MergeChange takes another record to fold into this one.
 */
using System;

using Brinora.Telvonex.Data;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Chat
{
    public enum UIRFieldType : byte {
        PWD = 1,
        APPROVAL_STATUS = 1,
        PRESENCE = 3,
        NICK = 4,
        FULL_NAME = 5,
        EMAIL = 6,
        ADDRESS = 7,
        PHONE = 8,
        HOMEPAGE = 9,
        GENDER = 10,
        BIRTHDAY = 11,
        HAS_PICTURE = 24
    }

    public delegate bool SmileySelectedCallback(Smiley selected);

    public interface IChatRequestProcessor
    {
        bool NeedSignInOut { get; }

        bool AllowRefreshContact { get; }

        void OpenAccntEditorView(ChatAccount accnt);

        void RequestGetOfflineContact(ChatAccount accntToGet);

        void OpenAddContactEditorView(ChatAccount accntToAdd);

        void RequestDelContacts(ChatAccount accnt, ChatContact[] contactToDel);

        void RequestGetOnlineContact(ChatAccount account);

        void RequestLogin(ChatAccount account);

        void RequestLogout(ChatAccount account);

        void SendChatMsg(ChatSession session, MoChat.ChatMsgType msgType, object content);

        void ApproveContact(ChatContact contact);

        void RefreshContact(ChatAccount accnt);
    }

    public interface IChatUIR : IStorable, IComparable
    {
        AccountType Type { get; set; }

        string ID { get; set; }

        string ShortID { get; }

        void MergeChange(IChatUIR uir);

        string Nick { get; set; }
        ContactPresence Presence { get; set; }

        void ToStream(System.IO.Stream stream, UIRFieldType[] fields);
    }
}
