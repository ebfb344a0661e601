/*
 * Fixed values for the chat component, kept in one class that cannot be instantiated. The account
 * table is described by three parallel arrays: column names, their data types in the same order,
 * and the positions of the key columns within them. The route info is built from the private chat
 * message type, so packets of that type are routed to this component.
 */
using System;
using System.Security.Cryptography;

using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.IO;

namespace Brinora.Telvonex.Component.Chat
{
  public sealed partial class Constants
  {
    private const Net.MoNet.MessageType MSG_TYPE = Net.MoNet.MessageType.CHAT;
    private const string SERVICE_ID = "IM_SERVICE";
    private const string DATA_ID = ".chat";

    // Chat session cannot have unlimited number of entries
    // only a fixed amount of calls are allowed and new ones replace old ones
    public const int MAX_ENTRIES_PER_SESSION = 10000;

    public const string ACCNT_TABLE = "CHAT_ACCNT";

    /// <summary>
    /// Positions into UID_DATA_COLUMNS, so the key is made of ID and TYPE together.
    /// </summary>
    public static readonly int[] UID_PRIMARY_KEY = new int[] { 0, 1 };

    public static readonly String[] UID_DATA_COLUMNS = new String[] {
			"ID", "TYPE", "PRESENCE", "PWD", "NICK" };

    public static readonly Type[] UID_DATA_TYPES = new Type[] { 
			DataTypes.STRING, DataTypes.BYTE, DataTypes.BYTE, DataTypes.STRING, DataTypes.STRING };

    public const string CONTACT_TABLE = "CHAT_CONTACT";

    /// <summary>
    /// The labels are fetched once, when the class is first used, so a later change of language
    /// does not update them.
    /// </summary>
    public static readonly String[] PRESENCE_TEXT = 
    { StringResources.INST.Get("OFFLINE"),
      StringResources.INST.Get("ONLINE"),
      StringResources.INST.Get("AWAY"),
      StringResources.INST.Get("BUSY"),
      StringResources.INST.Get("LOGIN_IN_PROGRESS")
    };

    public static readonly RouteInfo[] PACKETS_ROUTE_INFO = new RouteInfo[] { 
			new Net.MoNet.MoRouteInfo(MSG_TYPE) };

    private Constants() { }
  }
}
