using System;

namespace Brinora.Telvonex.Component.Rss2
{
public class Constants
{
	public static readonly String DB_NAME = "rssreader_1_0";
	
	public static readonly int DB_VERSION = 3;
	
	public static readonly String FEEDS_TABLE = "RSS_FEEDS";

	public static readonly String[] FEEDS_COLUMNS = {"FEED_ID", "LINK", "FEED_TITLE", "UPDATE_INTERVAL", "LAST_UPDATE", "LAST_ATTEMPT", "ERROR", "DISABLED" };

	public static readonly int[] FEEDS_KEYS = { 0 };

	public static readonly String ITEMS_TABLE = "RSS_ITEMS";

	public static readonly String[] ITEMS_COLUMNS = { "FEED_ID", "ITEM_ID", "GUID", "TITLE", "PUB_DATE", "READ", "RETRIEVED", "RECOMMENDED", "CONTAINS_RESOURCE" };

	public static readonly int[] ITEMS_KEYS = { 0, 1 };

	public static readonly String RESOURCE_CONTENT_TABLE = "RSS_RESOURCE_CONTENT";
	
	public static readonly String[] RESOURCE_CONTENT_DATA_COLUMNS = { "FEED_ID", "ITEM_ID", "RESOURCE_INDEX", "OFFSET", "CONTENT" };

	public static readonly String[] RESOURCE_CONTENT_COLUMNS = { "FEED_ID", "ITEM_ID", "RESOURCE_INDEX", "OFFSET", "LENGTH" };

	public static readonly int[] RESOURCE_CONTENT_KEYS = { 0, 1, 2 };

	public static readonly String ATTACHMENTS_TABLE = "RSS_ATTACHMENTS";

	public static readonly String[] ATTACHMENTS_COLUMNS = { "FEED_ID", "ITEM_ID", "TYPE", "LENGTH", "DATA" };

	public static readonly String ATTACHMENTS_COLUMN_TYPE = ATTACHMENTS_COLUMNS[3];

	public static readonly int[] ATTACHMENTS_KEYS = { 0, 1 };
}
}
