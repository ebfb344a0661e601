/*
 * Byte codes for the organizer email protocol: folders, request tags, email fields, actions, list
 * item kinds and importance. Because each enum is backed by byte, every code fits in one message
 * byte.
 */
using System;

namespace Brinora.Telvonex.Component.Organizer
{
	/// <summary>
	/// ERROR is zero, so an unset or default byte reads as ERROR.
	/// </summary>
	public enum FolderIndex : byte
	{
		ERROR = 0,
		INBOX = 1,
		SENT_MAIL = 2,
		CONTACT = 3,
		CALENDAR = 4,
		TASK = 5,
		SEARCH = 6
	}

	public enum OrganizerEmailTag : byte
	{
		COUNT			= 0x01,
		OFFSET			= 0x02,
		UNREAD			= 0x03,
		FOLLOW_UP		= 0x04,
		ENTRYID			= 0x05,
        KEYWORD         = 0x06,
        START_TIME      = 0x07,
        END_TIME        = 0x08,
        BODY_OFFSET     = 0x09,
        BODY_LENGTH     = 0x0A,
        ATTACHMENT_INDEX = 0x0B
	}

	/// <summary>
	/// The codes skip 0x04 and 0x0B to 0x0F, so SENT_TIME and ATTACHMENTS sit at 0x10 and 0x11.
	/// </summary>
	public enum EmailFieldType: byte
	{
		SUBJECT = 0x01,
		SENDER_NAME = 0x02,
		SENDER_EMAIL = 0x03,
		TO = 0x05,
		SIZE = 0x06,
		UNREAD = 0x07,
		IMPORTANCE = 0x08,
		CC = 0x09,
		BCC = 0x0A,
        SENT_TIME = 0x10,

        ATTACHMENTS = 0x11
    }

	/// <summary>
	/// Shares its name with the Rss2 Action enum, so code that imports both namespaces must qualify
	/// it.
	/// </summary>
	public enum Action: byte
	{
		ERROR		            = 0x00,
		EMAIL_BROWSE	        = 0x01,
		EMAIL_RETRIEVE	        = 0x02,
		EMAIL_DELETE	        = 0x03,
		EMAIL_SEARCH	        = 0x04,
		EMAIL_MARK		        = 0x05,
        EMAIL_GET_ATTACHMENT    = 0x06,
	}

	public enum OrganizerEmailCategoryType : byte
	{
		INBOX = 0x00,
		SENT_ITEMS = 0x01,
		SEARCH_MAIL = 0x02
	}

	public enum EmailItemType: byte
	{
		EMAIL			= 0x00,
		FOLDER			= 0x01,
		PARENT_DIR_IND	= 0x02,
	}

	public enum Importance: byte
	{
		LOW = 0x00,
		NORMAL = 0x01,
		HIGH = 0x02,
	}
}
