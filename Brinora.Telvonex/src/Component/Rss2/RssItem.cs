using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;

using Brinora.Telvonex.Data;
using Brinora.Telvonex.IO;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;
using Constants = Brinora.Telvonex.Component.Rss2.Constants;

namespace Brinora.Telvonex.Component.Rss2
{
	public class RssItem : ISmartListEntry,
        IComparable,
        ISmartDocument,
		IStorable, IComponentPreviewEntry
    {
        private static readonly Color HEADER_BACK = Color.FromArgb(0XE7E7E7);

		private long fParentFeedID;
		private int fItemID;
		private string fTitle;
		private int fDate;
		private string fURL;
		private string fAuthor;
		private string fTags;
		private byte fRscCnt;
		private bool fViewed;
		private RssItemContent fContent;

        private Hashtable fRssResources = Hashtable.Synchronized(new Hashtable(10));
        public ICollection RssResources { get { return fRssResources.Values; }}

        

        public RssItem(int parentFeedID, int itemID, string title, int date, string url, string author, string tags, bool viewed, RssItemContent content)
        {
            this.fItemID = itemID;
            this.fParentFeedID = parentFeedID;
            this.fDate = date;
            this.fViewed = viewed;
            Title = title;
            URL = url;
            Author = author;
            Tags = tags;
            this.fContent = content;
        }

        public RssItem() : this(-1, -1, null, 0, null, null, null, false, null)
        {
        }

        public object Key
        {
            get
            {
                return new StringBuilder().Append(ParentFeedID).Append("_").Append(fItemID).ToString();
            }
        }

		public long ParentFeedID
		{
			get { return fParentFeedID; }
		}

		public int ItemID
		{
			get { return fItemID; }
		}

		public string Title
		{
			get { return fTitle; }
            set { fTitle = (value == null) ? "" : value.Trim(' ', '\r', '\n', '\t'); }
		}

		public int Date
		{
            set { fDate = value; }
		}
		
		public string URL
		{
			get { return fURL; }
            set { fURL = (value == null)? "" : value; }
		}

		public string Author
		{
			get { return fAuthor; }
            set { fAuthor = (value == null) ? "" : value; }
		}

		public string Tags
		{
			get { return fTags; }
            set { fTags = (value == null) ? "" : value; }
		}

		public byte RscCnt
		{
			get { return fRscCnt; }
            set { fRscCnt = (value < 0)? (byte) 0 : value; }
		}

		public bool Viewed
		{
			get { return fViewed; }
			set { fViewed = value; }
		}

        public RssItemContent Content
        {
            get { return fContent; }
            set { fContent = value; }
        }
        

        #region ISmartListEntry
        public Image Icon
        {
            get
            {
                if (!fViewed)
                    return ImageResources.INSTANCE.Get("ITEM_UNREAD");
                return AbstractImageResources.BLACK_IMAGE_10_10;
            }
        }

        public Image SecondaryIcon
        {
            get
            {
                if (fRscCnt > 0)
                    return ImageResources.INSTANCE.Get("PIC");
                return AbstractImageResources.EMPTY_IMAGE;
            }
        }

        public int NumOfTextLines
        {
            get { return 1; }
        }

        public string LineTextAt(int index)
        {
            if (index == 0)
                return fTitle;
            return "";
        }

        public Color LineForeColorAt(int index)
        {
            return Color.Black;
        }

        public string AdditionalInfoText
        {
            get { return ""; }
        }

        public Color AdditionalInfoForeColor
        {
            get { return Color.Black; }
        }

        public bool IsCheckable
        {
            get { return true; }
        }
        #endregion

        #region IComparable
        public int CompareTo(object obj)
        {
            RssItem comp = obj as RssItem;
			if (comp != null)
			{
				if (fItemID == comp.fItemID && fParentFeedID == comp.fParentFeedID)
					return 0;
				if (fDate == comp.fDate)
					return fTitle.CompareTo(comp.fTitle);
				return fDate.CompareTo(comp.fDate);
			}
			return -1;
        }

		public override bool Equals(object obj)
		{
			RssItem comp = obj as RssItem;
			return comp != null && fItemID == comp.fItemID && fParentFeedID == comp.fParentFeedID;
		}

		public override int GetHashCode()
		{
			return fParentFeedID.GetHashCode() ^ fItemID;
		}
        #endregion

		#region IStorable
		public int NumOfColumn
		{
			get { return Constants.ITEM_DATA_COLUMNS.Length; }
		}

		public string TableName
		{
			get { return "RSS_ITEM"; }
		}

		public int[] KeyIdx
		{
			get { return Constants.ITEM_KEYS; }
		}

		public string ColNameAt(int idx)
		{
			return Constants.ITEM_DATA_COLUMNS[idx];
		}

		public object DataAt(int idx)
		{
			switch (idx)
			{
				case 0:	return fParentFeedID; 
				case 1:	return fItemID;
				case 2:	return fTitle;
				case 3:	return fDate;
				case 4:	return fURL;
				case 5:	return fAuthor;
				case 6:	return fTags;
				case 7: return fRscCnt;
				case 8: return fViewed;
			}
			return null;
		}
		
		#endregion
		
		/// <summary>
		/// Read a RssItem instance from Stream shared with MoApp framework.
		/// </summary>
		/// <param name="stream"></param>
		/// <exception cref="DataStoreException">If the given stream is not readable or has some unknown errors.</exception>
		public void FromNetworkStream(Stream stream)
		{
			if (stream == null || !stream.CanRead)
				throw new DataStoreException("The given stream is null or not readable");
			
			MoBinaryReader reader = new MoBinaryReader(stream); 
			fParentFeedID = reader.ReadInt64();
			fItemID = reader.ReadInt32();
			fTitle = reader.ReadUTF8WithByteLen();
			fDate = reader.ReadInt32();
			fURL = reader.ReadUTF8WithByteLen();
			fAuthor = reader.ReadUTF8WithByteLen();
			fTags = reader.ReadUTF8WithByteLen();
			fRscCnt = reader.ReadByte();
			reader.ReadUTF8WithIntLen();
		}


		/// <summary>
		/// Read a RssItem instance from Stream shared with MoApp framework.
		/// </summary>
		/// <param name="stream"></param>
		/// <exception cref="DataStoreException">If the given stream is not readable or has some unknown errors.</exception>
		public void FromStream(Stream stream)
		{
			FromNetworkStream(stream);
			MoBinaryReader reader = new MoBinaryReader(stream); 
			fViewed = reader.ReadBool();
		}

		/// <summary>
		/// Write a RssItem instance back to Stream shared with MoApp framework.
		/// </summary>
		/// <param name="stream"></param>
		/// <exception cref="DataStoreException">If the given stream is not writable or has some unknown errors.</exception>
		public void ToStream(Stream stream)
		{
			MoBinaryWriter writer = new MoBinaryWriter(stream); 
			writer.WriteInt64(fParentFeedID);
			writer.WriteInt32(fItemID);
			writer.WriteUTF8WithByteLen(fTitle);
			writer.WriteInt32(fDate);
			writer.WriteUTF8WithByteLen(fURL);
			writer.WriteUTF8WithByteLen(fAuthor);
			writer.WriteUTF8WithByteLen(fTags);
			writer.WriteByte(fRscCnt);
			writer.WriteInt32(0);
			writer.WriteBool(fViewed);
		}
		
		#region ISmartDocument
        public SmartDocSection[] GetDocSection()
        {
            ArrayList al = new ArrayList();
            if (fDate < 1150985368)
				{
					al.Add(new SmartDocSection(StringResources.INST.Get("DATE") + ": ", Color.Black, HEADER_BACK));
				}
            else
            {
					al.Add(new SmartDocSection(StringResources.INST.Get("DATE") + ": " + TimeConverter.TimeStampToDateTime(fDate).ToShortDateString(), Color.Black, HEADER_BACK));
				}
				al.Add(new SmartDocSection(StringResources.INST.Get("AUTHOR") + ": " + fAuthor, Color.Black, HEADER_BACK));
				al.Add(new SmartDocSection(StringResources.INST.Get("TITLE") + ": " + fTitle, Color.Black, HEADER_BACK));

            if (fContent == null)
                al.Add(new SmartDocSection("", Color.Gray, Color.White));
            else
                al.Add(new SmartDocSection(fContent.Content, Color.Black, Color.White));

			try
			{
				if (fRssResources.Values.Count > 0)
				{
					foreach (RssResource res in fRssResources.Values)
					{
						if (res.Content != null && res.Content.Content != null)
						{
							if (res.IsImage())
							{
								try
								{
								MemoryStream stream = new MemoryStream(res.Content.Content);
								System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(stream);
								al.Add(new SmartDocSection("", Color.Gray, Color.White));
								al.Add(new SmartDocSection(bmp));
								}
								catch (ArgumentException)
								{
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return (SmartDocSection[]) al.ToArray(typeof(SmartDocSection));
        }

        int ISmartDocument.HeaderSectionIdx { get { return 2; } }
        public bool SectionImmutable { get { return false; } }
		#endregion	

        public bool HasAnyUnloadedResouceContent()
        {
            foreach (RssResource res in fRssResources.Values)
            {
                if (res.Content == null)
                    return true;
            }
            return false;
        }

		public void AddResource(RssResource res)
		{
			fRssResources.Add(res.Key, res);
		}

		public void RemoveResource(RssResource res)
		{
			if (fRssResources.Contains(res.Key))
				fRssResources.Remove(res.Key);
		}

		public void ClearResources()
		{
			fRssResources.Clear();
		}

        /// <summary>
        /// Check if the given RssItemContent instance belongs to this item.
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public bool IsMyContent(RssItemContent content)
        {
            return content != null && fParentFeedID == content.ParentFeedID && fItemID == content.ItemID;
        }
    }
}
