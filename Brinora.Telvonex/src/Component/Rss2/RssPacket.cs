/*
 * Encodes RSS requests and decodes RSS replies: one action byte, then the fields of that action, all
 * big-endian. The component builds some requests under reply names (ITEMS, BODY, RESOURCES, RESOURCE,
 * CATEGORIES, FEEDS_INFO); ToByte sends them under the request codes of their group (LIST_ITEMS,
 * FETCH_BODY, LIST_RSC, FETCH_RSC, LIST_CATEGORY, FETCH_FEEDS_INFO), so the server sees only
 * 0x0_ and 0x2_ requests. Replies are decoded into the records the component reads from Content.
 */
using System;
using System.Collections;
using System.IO;
using Brinora.Telvonex.IO;
using Brinora.Telvonex.Net;

namespace Brinora.Telvonex.Component.Rss2
{
	public class RssPacket : IDataPacket
	{
		private Action fAction;
		private Action fRefAction = Action.NO_ACTION;
		private ArrayList fContent = new ArrayList();

		public Action Action
		{
			get { return fAction; }
		}

		// The request a FEEDS or ERROR reply answers; NO_ACTION for a pushed update.
		public Action RefAction
		{
			get { return fRefAction; }
		}

		public IList Content
		{
			get { return fContent; }
		}

		public RssPacket(Action action, params object[] data)
		{
			fAction = action;
			fContent.AddRange(data);
		}

		public byte[] ToByte()
		{
			MemoryStream buffer = new MemoryStream();
			MoBinaryWriter w = new MoBinaryWriter(buffer);
			try
			{
				switch (fAction)
				{
					case Action.LIST_FEEDS:
						w.WriteByte((byte)Action.LIST_FEEDS);
						break;
					case Action.FEEDS_INFO:
						w.WriteByte((byte)Action.FETCH_FEEDS_INFO);
						IList feeds = (IList)fContent[0];
						w.WriteInt32(feeds.Count);
						foreach (RssFeed feed in feeds)
							w.WriteInt64(feed.FeedID);
						break;
					case Action.CATEGORIES:
						w.WriteByte((byte)Action.LIST_CATEGORY);
						w.WriteByte((byte)(Language)fContent[0]);
						break;
					case Action.LIST_CATE_FEED:
						w.WriteByte((byte)Action.LIST_CATE_FEED);
						w.WriteInt32(((RssCategory)fContent[0]).ID);
						w.WriteInt32((int)fContent[1]);
						w.WriteInt32((int)fContent[2]);
						break;
					case Action.DELETE:
						w.WriteByte((byte)Action.UNSUBSCRIBE);
						w.WriteInt32(fContent.Count);
						foreach (long feedID in fContent)
							w.WriteInt64(feedID);
						break;
					case Action.SUBSCRIBE:
						w.WriteByte((byte)Action.SUBSCRIBE);
						w.WriteUTF8WithShortLen((string)fContent[0]);
						break;
					case Action.ITEMS:
						w.WriteByte((byte)Action.LIST_ITEMS);
						w.WriteInt64(((RssFeed)fContent[0]).FeedID);
						w.WriteInt32((int)fContent[1]);
						w.WriteInt32((int)fContent[2]);
						w.WriteInt32((int)fContent[3]);
						break;
					case Action.BODY:
					case Action.SEARCH_BODY:
						w.WriteByte((byte)(fAction == Action.BODY ? Action.FETCH_BODY : Action.FETCH_ORG_BODY));
						WriteItem(w, (RssItem)fContent[0]);
						w.WriteInt32((int)fContent[1]);
						w.WriteInt32((int)fContent[2]);
						break;
					case Action.RESOURCES:
						w.WriteByte((byte)Action.LIST_RSC);
						WriteItem(w, (RssItem)fContent[0]);
						break;
					case Action.RESOURCE2:
						w.WriteByte((byte)Action.FETCH_PICT);
						WriteResource(w, (RssResource)fContent[0]);
						w.WriteInt16((short)fContent[1]);
						w.WriteInt16((short)fContent[2]);
						break;
					case Action.RESOURCE:
						w.WriteByte((byte)Action.FETCH_RSC);
						WriteResource(w, (RssResource)fContent[0]);
						w.WriteInt32((int)fContent[1]);
						w.WriteInt32((int)fContent[2]);
						break;
					default:
						throw new RssException("No request for " + fAction);
				}
				return buffer.ToArray();
			}
			catch (RssException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new RssException("Encode failed", ex);
			}
		}

		private static void WriteItem(MoBinaryWriter w, RssItem item)
		{
			w.WriteInt64(item.ParentFeedID);
			w.WriteInt32(item.ItemID);
		}

		private static void WriteResource(MoBinaryWriter w, RssResource res)
		{
			w.WriteInt64(res.ParentFeedID);
			w.WriteInt32(res.ItemID);
			w.WriteByte(res.ResourceIndex);
		}

		public static RssPacket FromByte(byte[] data)
		{
			MemoryStream stream = new MemoryStream(data);
			MoBinaryReader r = new MoBinaryReader(stream);
			try
			{
				RssPacket packet = new RssPacket((Action)r.ReadByte());
				IList c = packet.fContent;
				int n;
				switch (packet.fAction)
				{
					case Action.FEEDS:
						packet.fRefAction = (Action)r.ReadByte();
						for (n = r.ReadInt32(); n > 0; n--)
						{
							RssFeed feed = new RssFeed();
							feed.FromNetworkStream(stream);
							c.Add(feed);
						}
						break;
					case Action.FEEDS_INFO:
						for (n = r.ReadInt32(); n > 0; n--)
						{
							c.Add(r.ReadInt64());
							c.Add(r.ReadInt32());
						}
						break;
					case Action.CATEGORIES:
						for (n = r.ReadInt32(); n > 0; n--)
						{
							RssCategory category = new RssCategory();
							category.FromNetworkStream(stream);
							c.Add(category);
						}
						break;
					case Action.ITEMS:
						for (n = r.ReadInt32(); n > 0; n--)
						{
							RssItem item = new RssItem();
							item.FromNetworkStream(stream);
							c.Add(item);
						}
						break;
					case Action.BODY:
						// the content reads to the end of its stream and closes it
						RssItemContent content = new RssItemContent();
						content.FromNetworkStream(Rest(stream));
						c.Add(content);
						break;
					case Action.ERROR:
						packet.fRefAction = (Action)r.ReadByte();
						c.Add((ErrorCode)r.ReadByte());
						break;
					case Action.DELETED:
						for (n = r.ReadInt32(); n > 0; n--)
							c.Add(r.ReadInt64());
						break;
					case Action.RESOURCES:
						long feedID = r.ReadInt64();
						int itemID = r.ReadInt32();
						n = r.ReadInt32();
						for (int i = 0; i < n; i++)
						{
							string url = r.ReadUTF8WithByteLen();
							int size = r.ReadInt32();
							c.Add(new RssResource(feedID, itemID, url, size, r.ReadUTF8WithByteLen(), (byte)i));
						}
						break;
					case Action.RESOURCE:
						RssResourceContent resource = new RssResourceContent();
						resource.FromStream(Rest(stream));
						c.Add(resource);
						break;
				}
				return packet;
			}
			catch (Exception ex)
			{
				throw new RssException("Decode failed", ex);
			}
		}

		private static Stream Rest(MemoryStream stream)
		{
			byte[] rest = new byte[stream.Length - stream.Position];
			stream.Read(rest, 0, rest.Length);
			return new MemoryStream(rest);
		}
	}
}
