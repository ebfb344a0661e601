using System;
using System.Drawing;
using System.IO;

using Brinora.Telvonex.Data;
using Brinora.Telvonex.IO;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.Rss2
{
	public class RssFeed : ISmartListEntry, IComparable, IStorable
	{
		private long			fFeedID;
		private int	fLastUpdate;
		private string			fTitle;
		private string			fURL;
		private string			fCategory;
		private int			fNumOfItems;
		private int			fNumOfUnreadItems;
		private int			fLastItemID;
		private bool			bNeedUpdate;
		private bool			fPreferFullText;

		public bool PreferFullText 
		{
			get { return fPreferFullText; }
			set { fPreferFullText = value; }
		}

		public bool NeedUpdate
		{
			get { return bNeedUpdate; }
			set { bNeedUpdate = value; }
		}

		public int LastItemID
		{
			get { return fLastItemID; }
			set { fLastItemID = value; }
		}

		public int NumOfItems
		{
			get { return fNumOfItems; }
			set { fNumOfItems = (value >= 0 ? value : 0); }
		}

		public int NumOfUnreadItems
		{
			get { return fNumOfUnreadItems; }
			set { fNumOfUnreadItems = (value >= 0 ? (value < fNumOfItems ? value : fNumOfItems) : 0); }
		}

		public string Title
		{
			get { return fTitle; }
			set
			{
				if (value == null)
					fTitle = "";
				else
					fTitle = value.Replace('\n', ' ').Replace('\r', ' ').TrimStart();
			}
		}

		public string URL
		{
			get { return fURL; }
			set
			{
				if (value == null)
					fURL = "";
				else
					fURL = value;
			}
		}

		public long FeedID
		{
			get { return fFeedID; }
		}

		public string CategoryName
		{
			get { return fCategory; }
			set { fCategory = value; }
		}

		public bool IsMyChannelFeed
		{
			get { return CategoryName == "__%MyC"; }
		}

		// Constructor

		private RssFeed(long feedID, string title, string URL,
			int lastUpdate, int lastItemID, int numOfItems, bool preferFullText)
		{
			this.fCategory = "";
			this.fFeedID = feedID;
			this.fLastUpdate = lastUpdate;
			this.fURL = URL;
			this.Title = title;
			this.fLastItemID = lastItemID;
			this.fNumOfItems = numOfItems;
			this.fNumOfUnreadItems = numOfItems;
			this.bNeedUpdate = false;
			this.fPreferFullText = preferFullText;
		}

		public RssFeed() : this(-1, null, null, 0, -1, 0, false)
		{
		}

		// ISmartListEntry
		public Image Icon
		{
			get {
				if (this.fNumOfUnreadItems != 0)
					return ImageResources.INSTANCE.Get("FEED_COLOR");
				else
					return ImageResources.INSTANCE.Get("FEED_GRAY");
			}
		}

		public Image SecondaryIcon
		{
			get { return AbstractImageResources.EMPTY_IMAGE; }
		}

		public int NumOfTextLines
		{
			get { return 1; }
		}

		public string AdditionalInfoText
		{
			get { return "(" + fNumOfUnreadItems + ")"; }
		}

		public Color AdditionalInfoForeColor
		{
			get { return Color.Black; }
		}

		public string LineTextAt(int index)
		{
			if (index == 0)
				return fTitle;
			else
				return "";
		}

		public Color LineForeColorAt(int index)
		{
			return Color.Black;
		}

		public bool IsCheckable
		{
			get { return true; }
		}

		// IComparable
		public int CompareTo(object obj)
		{
			RssFeed feed = obj as RssFeed;

			if (feed != null)
			{
				if (this.FeedID == feed.FeedID)
					return 0;
				else
				{
					int result = this.fTitle.CompareTo(feed.fTitle);
					return (result != 0 ? result : this.FeedID.CompareTo(feed.FeedID));
				}
			}
			else
				return -1;
		}

		public override bool Equals(Object obj)
		{
			return (CompareTo(obj) == 0);
		}

		public override int GetHashCode()
		{
			return fFeedID.GetHashCode();
		}

		// IStorable
		public int NumOfColumn
		{
			get { return Constants.FEED_DATA_COLUMNS.Length; }
		}

		public string TableName
		{
			get
			{
				return "RSS_FEED";
			}
		}

		public int[] KeyIdx
		{
			get
			{
				return Constants.FEED_KEYS;
			}
		}

		public string ColNameAt(int idx)
		{
			return Constants.FEED_DATA_COLUMNS[idx];
		}

		public object DataAt(int idx)
		{
			switch (idx)
			{
				case 0:
					return fFeedID;
				case 1:
					return fTitle;
				case 2:
					return fURL;
				case 3:
					return fLastUpdate;
				case 4:
					return fLastItemID;
				case 5:
					return fPreferFullText;
				default:
					return null;
			}
		}

		public void FromNetworkStream(Stream stream)
		{
			if (stream == null || !stream.CanRead)
				throw new DataStoreException("The given stream is null or not readable");

			MoBinaryReader reader = new MoBinaryReader(stream);

			this.fFeedID = reader.ReadInt64();
			this.fTitle = reader.ReadUTF8WithByteLen();
			this.fURL = reader.ReadUTF8WithByteLen();
			this.fLastUpdate = reader.ReadInt32();
			this.fLastItemID = reader.ReadInt32();
			reader.ReadUTF8WithIntLen();
			// in server's perspective, we don't have to keep the
			// last item's content, since it will always get the max one
		}

		public void FromStream(Stream stream)
		{
			if (stream == null || !stream.CanRead)
				throw new DataStoreException("The given stream is null or not readable");

			MoBinaryReader reader = new MoBinaryReader(stream);

			this.fFeedID = reader.ReadInt64();
			this.fTitle = reader.ReadUTF8WithByteLen();
			this.fURL = reader.ReadUTF8WithByteLen();
			this.fLastUpdate = reader.ReadInt32();
			this.fLastItemID = reader.ReadInt32();
			this.fPreferFullText = reader.ReadBool();
		}

		public void ToStream(Stream stream)
		{
			MoBinaryWriter writer = new MoBinaryWriter(stream);

			writer.WriteInt64(this.fFeedID);
			writer.WriteUTF8WithByteLen(this.fTitle);
			writer.WriteUTF8WithByteLen(this.fURL);
			writer.WriteInt32(this.fLastUpdate);
			writer.WriteInt32(this.fLastItemID);
			writer.WriteBool(this.fPreferFullText);
		}
	}
}
