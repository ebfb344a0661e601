/*
 * Declares the byte-backed codes of the email component: actions, account field selectors, send
 * results, server types, priorities, and account and message states.
 */
using System;

using Brinora.Telvonex.Net;
using Brinora.Telvonex.Net.MoNet;
using Brinora.Telvonex.Component;

namespace Brinora.Telvonex.Component.Email
{
    /// <summary>
    /// Codes 1 to 9 and 11 form one block, and 101, 103 and 104 form another. 10 and 102 are
    /// unassigned, so a new code must avoid every listed number.
    /// </summary>
    public enum Action : byte {
        SEND_EMAIL = 1,
        SEND_WITH_ORIGINAL = 2,
        GET_EMAIL_CONTENT = 3,
        DELETE_EMAIL = 4,
        GET_MY_ACCOUNTS = 5,
        UPDATE_ACCOUNT = 6,
        DELETE_ACCOUNT = 7,
        START_EMAIL_SERVICE = 8,
        END_EMAIL_SERVICE = 9,        
        FETCH_EMAIL_FOR_ACCOUNTS = 11,        
        ON_PUSH_EMAIL = 101,
        CHANLLENGE = 103,
        ON_NEW_EMAIL_FOR_ALL_ACCOUNTS = 104,

    }

    public enum AccountFieldType : byte {
        ServerType = 1,
        ServerAddr = 2,
        Username = 3,
        Password = 4,
        Status = 5
    }

    public enum SendResult : byte {
        SUCCESS = 0,
        RETRIEVE_ATTACHMENT_ERR = 1,
        RETRIEVE_ORIGINAL_ERR = 2,
        UNKNOWN = 255
    }

    public enum ServerType : byte {
        POP3 = 1,
        IMAP = 2,
        SPOP3 = 3,
        SIMAP = 4
    }

    public enum Priority : byte {
        NONE = 0,
        HIGH = 1,
        NORMAL = 2,
        LOW = 3
    }

    public enum AccountStatus : byte {
        OK = 0,
        SERVER_NOT_REACHABLE = 1,
        LOGIN_FAIL = 2,
        WAITING_FOR_VERIFICATION = 3,
        CANT_DETECT_EMAIL_SETTING = 4,
        ONLY_ONE_EMAIL_ACCOUNT = 5
    }

    /// <summary>
    /// RETRIEVE_ATTACHMENT_ERR is 6 here but 1 in SendResult, so converting between the two must
    /// map by name, not by value.
    /// </summary>
    public enum EmailStatus : byte {
        UNREAD = 0, 
        READ = 1, 
        REPLIED = 2, 
        DELIVERED = 3, 
        DRAFT = 4, 
        SENT = 5, 
        RETRIEVE_ATTACHMENT_ERR = 6, 
        RETRIEVE_ORIGINAL_ERR = 7, 
        UNKNOWN_ERR = 8
    }
}
