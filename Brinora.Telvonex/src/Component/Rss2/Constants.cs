/*
 * Holds the names, column lists and key positions of the RSS reader's four database tables, the
 * message routes, and the column names with matching value types of the records sent over them.
 * Each key array lists indexes into the column array of the same table or record, and each types
 * array runs in step with its column array. Static fields are set in textual order, so a field
 * built from another must stay below it.
 */
using System;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Net.MoNet;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Rss2
{
public class Constants
{
	public static readonly String DB_NAME = "rssreader_1_0";
	
	public static readonly int DB_VERSION = 3;
	
	public static readonly String FEEDS_TABLE = "RSS_FEEDS";

	public static readonly String[] FEEDS_COLUMNS = {"FEED_ID", "LINK", "FEED_TITLE", "UPDATE_INTERVAL", "LAST_UPDATE", "LAST_ATTEMPT", "ERROR", "DISABLED" };

	/// <summary>
	/// Indexes into FEEDS_COLUMNS, so { 0 } makes FEED_ID the only key column; reordering those
	/// columns changes the key.
	/// </summary>
	public static readonly int[] FEEDS_KEYS = { 0 };

	public static readonly String ITEMS_TABLE = "RSS_ITEMS";

	public static readonly String[] ITEMS_COLUMNS = { "FEED_ID", "ITEM_ID", "GUID", "TITLE", "PUB_DATE", "READ", "RETRIEVED", "RECOMMENDED", "CONTAINS_RESOURCE" };

	/// <summary>
	/// { 0, 1 } picks FEED_ID and ITEM_ID, so an item is keyed within its feed.
	/// </summary>
	public static readonly int[] ITEMS_KEYS = { 0, 1 };

	public static readonly String RESOURCE_CONTENT_TABLE = "RSS_RESOURCE_CONTENT";
	
	/// <summary>
	/// Shares its first four columns with RESOURCE_CONTENT_COLUMNS but ends in CONTENT where that
	/// list ends in LENGTH.
	/// </summary>
	public static readonly String[] RESOURCE_CONTENT_DATA_COLUMNS = { "FEED_ID", "ITEM_ID", "RESOURCE_INDEX", "OFFSET", "CONTENT" };

	public static readonly String[] RESOURCE_CONTENT_COLUMNS = { "FEED_ID", "ITEM_ID", "RESOURCE_INDEX", "OFFSET", "LENGTH" };

	public static readonly int[] RESOURCE_CONTENT_KEYS = { 0, 1, 2 };

	public static readonly String ATTACHMENTS_TABLE = "RSS_ATTACHMENTS";

	public static readonly String[] ATTACHMENTS_COLUMNS = { "FEED_ID", "ITEM_ID", "TYPE", "LENGTH", "DATA" };

	/// <summary>
	/// Reads index 2, "TYPE"; moved above ATTACHMENTS_COLUMNS, it would index a still-null array.
	/// </summary>
	public static readonly String ATTACHMENTS_COLUMN_TYPE = ATTACHMENTS_COLUMNS[2];

	public static readonly int[] ATTACHMENTS_KEYS = { 0, 1 };

	// Both routes share the RSS message type: feed commands go on the first, items, bodies and resources on
	// ROUTE_INFO_DATA.
	public static readonly RouteInfo[] PACKETS_ROUTE_INFO = { new MoRouteInfo(MessageType.RSS) };

	/// <summary>
	/// The array's single element itself, so both fields refer to one object.
	/// </summary>
	public static readonly RouteInfo ROUTE_INFO_DATA = PACKETS_ROUTE_INFO[0];

	// The category tag of my own feeds; a literal, so it is the same string object as the one RssDataManager sets.
	public const string CATEGORY_MY_FEED = "__%MyC";

	/// <summary>
	/// A bare line feed, with no carriage return.
	/// </summary>
	public const string RETURN = "\n";

	// Column lists in the order of each record's DataAt.
	public static readonly String[] FEED_DATA_COLUMNS = { "FEED_ID", "TITLE", "URL", "LAST_UPDATE", "LAST_ITEM_ID", "PREFER_FULL_TEXT" };

	public static readonly Type[] FEED_DATA_TYPES = { DataTypes.INT64, DataTypes.STRING, DataTypes.STRING, DataTypes.INT32, DataTypes.INT32, DataTypes.BOOLEAN };

	public static readonly int[] FEED_KEYS = { 0 };

	public static readonly String[] ITEM_DATA_COLUMNS = { "FEED_ID", "ITEM_ID", "TITLE", "DATE", "URL", "AUTHOR", "TAGS", "RSC_CNT", "VIEWED" };

	/// <summary>
	/// Nine types for the nine item columns; RSC_CNT is held as a BYTE.
	/// </summary>
	public static readonly Type[] ITEM_DATA_TYPES = { DataTypes.INT64, DataTypes.INT32, DataTypes.STRING, DataTypes.INT32, DataTypes.STRING, DataTypes.STRING, DataTypes.STRING, DataTypes.BYTE, DataTypes.BOOLEAN };

	public static readonly int[] ITEM_KEYS = { 0, 1 };

	public static readonly String[] ITEM_CONTENT_DATA_COLUMNS = { "FEED_ID", "ITEM_ID", "OFFSET", "FULL_LENGTH", "IS_FULL_TEXT", "CONTENT" };

	public static readonly Type[] ITEM_CONTENT_DATA_TYPES = { DataTypes.INT64, DataTypes.INT32, DataTypes.INT32, DataTypes.INT32, DataTypes.BOOLEAN, DataTypes.STRING };

	public static readonly int[] ITEM_CONTENT_KEYS = { 0, 1 };

	public static readonly String[] RESOURCE_DATA_COLUMNS = { "FEED_ID", "ITEM_ID", "RESOURCE_INDEX", "URL", "SIZE", "MIME_TYPE" };

	public static readonly Type[] RESOURCE_DATA_TYPES = { DataTypes.INT64, DataTypes.INT32, DataTypes.BYTE, DataTypes.STRING, DataTypes.INT32, DataTypes.STRING };

	public static readonly int[] RESOURCE_KEYS = { 0, 1, 2 };

	/// <summary>
	/// Follows RESOURCE_CONTENT_DATA_COLUMNS: the fifth type, BYTE_ARR, is for CONTENT, not LENGTH.
	/// </summary>
	public static readonly Type[] RESOURCE_CONTENT_DATA_TYPES = { DataTypes.INT64, DataTypes.INT32, DataTypes.BYTE, DataTypes.INT32, DataTypes.BYTE_ARR };
}
}
