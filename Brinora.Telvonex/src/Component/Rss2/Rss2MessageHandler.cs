/*
 * Byte codes for the news feed protocol: actions, view tabs, languages, error codes and the
 * results of adding a feed.
 */
using System;

namespace Brinora.Telvonex.Component.Rss2
{
	/// <summary>
	/// The high nibble groups the codes: 0x0_ feed commands, 0x1_ feed data and errors, 0x2_ item
	/// commands, 0x3_ item data.
	/// </summary>
	public enum Action: byte
	{
		NO_ACTION		 = 0x00,
		LIST_FEEDS		 = 0x01,
		QUERY_FEEDS		 = 0x02,
		SUBSCRIBE		 = 0x03,
		UNSUBSCRIBE		 = 0x04,
		LIST_CATEGORY	 = 0x05,
		LIST_CATE_FEED   = 0x06,
		FETCH_FEEDS_INFO = 0x0A,
		FEEDS			 = 0x11,
		ERROR			 = 0x12,
		DELETED          = 0x13,
		CATEGORIES		 = 0x14,
		FEEDS_INFO       = 0x16,
		LIST_ITEMS		 = 0x21,
		FETCH_BODY		 = 0x22,
		LIST_RSC		 = 0x23,
		FETCH_RSC		 = 0x24,
		FETCH_PICT       = 0x25,
		FETCH_ORG_BODY   = 0x26,
		ITEMS			 = 0x31,
		BODY			 = 0x32,
		RESOURCES		 = 0x33,
		RESOURCE        = 0x34,
		// Names the component sends under: a delete is an unsubscribe, the original body, a scaled picture;
		// PUSH is a free code of the feed data group.
		DELETE           = UNSUBSCRIBE,
		SEARCH_BODY      = FETCH_ORG_BODY,
		RESOURCE2        = FETCH_PICT,
		PUSH             = 0x15
	}

	public enum RssMainViewCategoryType: byte
	{
		MY_CHANNEL = 0x00,
		BROWSE_CHANNEL
	}

	public enum Language: byte
	{
		ALL = 0,
		ENG,
		CHN
	}

	/// <summary>
	/// Starts at 1, unlike AddFeedResult, where zero means SUCCEED.
	/// </summary>
	public enum ErrorCode : byte
	{
		INVALID_URL		= 0x01,
		HTTP_ERR		= 0x02,
		INVALID_RSS		= 0x03,
		FEED_NOT_FOUND	= 0x04,
		ITEM_NOT_FOUND	= 0x05,
		RSC_NOT_AVAILABLE	= 0x06,
	}

    public enum AddFeedResult: byte
    {
        SUCCEED = 0,
        INVALID_URL,
        NO_FEED_FOUND,
        FEED_PARSE_ERR,
        UNKNOWN_ERR
    }
}
