/*
 * Holds one stored chunk of resource bytes for an item in a feed, identified by feed ID, item ID
 * and resource index. It exposes the same fields as database columns through DataAt and as a
 * binary record through ToStream/FromStream. FromStream accepts a GZip-compressed body as well as
 * a plain one.
 */
using System.IO;
using System.Text;
using System;

using Brinora.Telvonex.Data;
using Brinora.Telvonex.IO;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Rss2
{
public class RssResourceContent : IStorable
{
	private long fParentFeedID;
	
	private int fItemID;
	
	/// <summary>
	/// The setter ignores null, so a null passed to a constructor leaves this field null.
	/// </summary>
	private byte[] fContentPart;
	
	private int fOffset;
	
	private byte fResourceIndex;
	
	public long ParentFeedID
	{
		get
		{ 
			return fParentFeedID;
		}
	}
	
	public int ItemID
	{
		get
		{ 
			return fItemID;
		}
	}
	
	public byte[] Content
	{
		get
		{
			return fContentPart;
		}
		set
		{
			if (value == null) return;
			fContentPart = value;
		}
	}
	
	public int Offset
	{
		get
		{
			return fOffset;
		}
	}
	
	public byte ResourceIndex
	{
		get
		{ 
			return fResourceIndex;
		}
	}

	/// <summary>
	/// Joins feed ID, item ID and resource index with underscores. For example, feed 7, item 3,
	/// index 0 gives "7_3_0". Offset is not part of the key.
	/// </summary>
	public object Key
	{
		get
		{
			return new StringBuilder().Append(ParentFeedID).Append("_").Append(fItemID).Append("_").Append(fResourceIndex).ToString();
		}
	}

	public RssResourceContent(int parentFeedID, int itemID, int offset, byte[] content) 
	{
		fParentFeedID = parentFeedID;
		fItemID = itemID;
		fOffset = offset;
		Content = content;
	}
	
	/// <summary>
	/// Builds an empty record with feed and item IDs of -1, offset 0 and no content, ready to be
	/// filled by FromStream.
	/// </summary>
	public RssResourceContent() : this(-1, -1, 0, null) 
	{
	}
	
	public void AppendContent(RssResourceContent content) 
	{
	}

	public int NumOfColumn
	{
		get
		{
			return Constants.RESOURCE_CONTENT_DATA_COLUMNS.Length;
		}
	}

	public String TableName
	{
		get
		{
			return Constants.RESOURCE_CONTENT_TABLE;
		}
	}
	
	public int[] KeyIdx
	{
		get
		{
			return Constants.RESOURCE_CONTENT_KEYS;
		}
	}
	
	public string ColNameAt(int idx)
	{
		return Constants.RESOURCE_CONTENT_DATA_COLUMNS[idx];
	}
	
	/// <summary>
	/// Columns are, in order: feed ID, item ID, resource index, offset and content bytes. Any other
	/// index returns null.
	/// </summary>
	public object DataAt(int idx)
	{
		switch (idx)
		{
			case 0:
				return fParentFeedID;
			case 1:
				return fItemID;
			case 2:
				return fResourceIndex;
			case 3:
				return fOffset;
			case 4:
				return fContentPart;
			default:
				return null;
		}
	}

	/// <summary>
	/// Record layout is Int64 feed ID, Int32 item ID, a resource index byte, Int32 offset, a flag
	/// byte, and then the content bytes. The flag is written as 0, which FromStream reads as "not
	/// compressed".
	/// </summary>
	public void ToStream(Stream stream)
	{
		MoBinaryWriter writer = new MoBinaryWriter(stream);
		writer.WriteInt64(fParentFeedID);
		writer.WriteInt32(fItemID);
		writer.WriteByte(fResourceIndex);
		writer.WriteInt32(fOffset);
		writer.WriteByte(0);
		writer.WriteBytes(fContentPart);
	}

	public void FromStream(Stream stream) 
	{
		MoBinaryReader reader = new MoBinaryReader(stream);
		fParentFeedID = reader.ReadInt64();
		fItemID = reader.ReadInt32();
		fResourceIndex = reader.ReadByte();
		fOffset = reader.ReadInt32();
		// A flag of 1 means the rest of the stream is GZip data. It is decompressed into a
		// MemoryStream, the source stream is closed, and reading continues from the decompressed
		// copy.
		if (reader.ReadByte() == 1)
		{
			Stream oldStream = stream;
			reader = new MoBinaryReader(new MemoryStream(GZipUtils.Decompress(stream)));
			oldStream.Close();
			stream = reader.BaseStream;
		}
		// The content is everything left after the header, taken from Length minus Position. The
		// stream read here must therefore report its Length.
		fContentPart = reader.ReadBytes((int) (stream.Length - stream.Position));
	}
}
}
