using System;
using System.Text;
using System.IO;

using Brinora.Telvonex.Data;
using Brinora.Telvonex.IO;

namespace Brinora.Telvonex.Component.Rss2
{
	/// <summary>
	/// Each RssResource represents a resource attached with a RssItem
	/// </summary>
	public class RssResource : IStorable
	{

		// table keys
		private long	fParentFeedID;	// foreign key on RssFeed
		private int		fItemID;		// foreign key on RssItem
		private string	fURL;			// not null
		private int		fSize;			// >= 0
		private string	fMimeType;	
		private byte	fResourceIndex;

		private RssResourceContent fContent;


		/// <summary>
		/// Gets the key uniquely identify a resource
		/// </summary>
		public object Key
		{
			get { return new StringBuilder().Append(ParentFeedID).Append("_").Append(fItemID).Append("_").Append(fResourceIndex).ToString(); }
		}

		public object ItemKey
		{
			get	{ return new StringBuilder().Append(ParentFeedID).Append("_").Append(fItemID).ToString(); }
		}

		public byte ResourceIndex
		{
			get { return fResourceIndex; }
			set	{ fResourceIndex = value; }
		}
		
		public long ParentFeedID
		{
			get	{ return fParentFeedID; }
			set	{ fParentFeedID = value; }
		}
		
		public int ItemID
		{
			get	{ return fItemID; }
			set	{ fItemID = value; }
		}
		
		public string URL
		{
			get	{ return fURL; }
			set	{ if (value == null) fURL = ""; else fURL = value; }
		}
		
		public int Size
		{
			get	{ return fSize; }
			set	{ if (value < 0) fSize = 0; else fSize = value; }
		}

		public RssResourceContent Content
		{
			get { return fContent; }
			set { fContent = value; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parentFeedID">ID of the feed that this resource told to belong to</param>
		/// <param name="itemID">ID of the parent item that this resource told to belong to</param>
		/// <param name="url">URL of this resource told to be located at</param>
		/// <param name="size">The size of resource content</param>
		public RssResource(long parentFeedID, int itemID, string url, int size, string mimeType, byte resourceIndex)
		{
			fParentFeedID = parentFeedID;
			fItemID = itemID;
			fURL = url;
			fSize = size;
			fMimeType = mimeType;
			fResourceIndex = resourceIndex;
		}

		public RssResource() : this(-1, -1, "", 0, "", 0)
		{}

		#region IStorable members

		public int NumOfColumn
		{	get	{ return Constants.RESOURCE_DATA_COLUMNS.Length;	}
		}
		
		public string TableName
		{	get { return "RSS_RESOURCE";}
		}
		
		public int[] KeyIdx
		{	get	{ return Constants.RESOURCE_KEYS;}
		}
		
		public string ColNameAt(int idx)
		{
			return Constants.RESOURCE_DATA_COLUMNS[idx];
		}
		
		
		public object DataAt(int idx)
		{
			switch(idx) 
			{
				case 0:	return fParentFeedID;
				case 1:	return fItemID;
				case 2:	return fResourceIndex;
				case 3:	return fURL;
				case 4:	return fSize;
				case 5:	return fMimeType;			
				default: return null;
			}
		}
		#endregion 

		#region IO stuff

		public void FromNetworkStream(Stream stream)
		{
			if(stream == null || !stream.CanRead)
				throw new Data.DataStoreException("The given stream is null or not readable");

			MoBinaryReader reader = new MoBinaryReader(stream);
			fURL = reader.ReadUTF8WithByteLen();
			fSize = reader.ReadInt32();
			fMimeType = reader.ReadUTF8WithByteLen();
		}

		public void FromStream(Stream stream)
		{
			if(stream == null || !stream.CanRead)
				throw new Data.DataStoreException("The given stream is null or not readable");

			MoBinaryReader reader = new MoBinaryReader(stream);

			fParentFeedID = reader.ReadInt64();
			fItemID = reader.ReadInt32();
			fResourceIndex = reader.ReadByte();
			fURL = reader.ReadUTF8WithByteLen();
			fSize = reader.ReadInt32();
			fMimeType = reader.ReadUTF8WithByteLen();

		}
		
		public void ToStream(Stream stream)
		{
			MoBinaryWriter writer = new MoBinaryWriter(stream);
			writer.WriteInt64(fParentFeedID);
			writer.WriteInt32(fItemID);
			writer.WriteByte(fResourceIndex);
			writer.WriteUTF8WithByteLen(fURL);
			writer.WriteInt32(fSize);
			writer.WriteUTF8WithByteLen(fMimeType);
		}

		/// <summary>
		/// Determine whether this resource is an image
		/// Return false if the mine type of this resource is empty
		/// </summary>
		/// <returns></returns>
		public bool IsImage()
		{
			if(Brinora.Telvonex.Resources.AbstractStringResources.IsEmptyString(fMimeType))
				return false;
			else if (fMimeType.StartsWith("image"))
				return true;
			else return false;
		}

		#endregion
	}
}
