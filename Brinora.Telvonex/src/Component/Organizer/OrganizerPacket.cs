/*
 * Encodes requests for browsing, deleting, marking, retrieving and searching e-mails and for
 * fetching attachments. It also decodes the server's replies into Email, Folder and
 * EmailAttachment objects. Both directions start with a folder index byte and an action byte.
 * ToByte then writes tagged fields taken by position from Content, while FromByte fills Content
 * with values in reply order. Callers must therefore place request items where ToByte expects them
 * and read reply items where FromByte puts them. Any failure in either direction is rethrown as an
 * OrganizerException that wraps the cause.
 */
using System;
using System.Collections;
using Brinora.Telvonex;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Util;

using System.IO;

using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.Organizer
{
	public class OrganizerPacket:IDataPacket
	{
		private ArrayList fContent;
		private Action fAction;
		private FolderIndex fFolderIndex;

		public FolderIndex FolderIndex
		{
			get{return fFolderIndex;}
        }
		public Action Action
		{
			get{return fAction;}
		}
		public IList Content
		{
			get{return fContent;}
		}
		/// <summary>
		/// Items are appended in the given order. ToByte reads them by position and casts each one
		/// to the type its action expects.
		/// </summary>
		public OrganizerPacket(FolderIndex folderIndex,Action action,params Object[] data)
			: this(folderIndex,action)
		{
			foreach(Object o in data)
				fContent.Add(o);
		}

		#region helper functions
		public OrganizerPacket(FolderIndex folderIndex,Action action)
			:this()
		{
			fFolderIndex = folderIndex;
			fAction = action;
		}

		/// <summary>
		/// Every constructor chains here, so Content is never null.
		/// </summary>
		private OrganizerPacket()
		{
			fContent = new ArrayList();
		}
		#endregion
		/// <summary>
		/// After the header, each field is a tag byte followed either by a UTF-8 string with a
		/// short length prefix or by Int16 4 and an Int32.
		/// </summary>
		public byte[] ToByte()
		{
			Stream stream = new MemoryStream();
			try
			{
				BinaryWriter writer = new BinaryWriter(stream);
				writer.Write((byte)fFolderIndex);
				writer.Write((byte) fAction);
				switch(fAction)
				{
					case Action.EMAIL_BROWSE:
						// The count byte is the number of Content items. Items 0 and 1 are written
						// only as a pair, under tags 1 and 2. Items 2 to 6 then add tags 3, 4, 7,
						// 8 and 5 in that order, so seven items give tags 1,2,3,4,7,8,5. Items 4
						// and 5 must be boxed ints.
						IOUtils.WriteByte(writer,(byte)fContent.Count);
						if(fContent.Count >=2 )
						{
							IOUtils.WriteByte(writer,1);
							IOUtils.WriteUTF8WithShortLeng(writer,(string)fContent[0]);
							IOUtils.WriteByte(writer,2);
							IOUtils.WriteUTF8WithShortLeng(writer,(string)fContent[1]);
						}
						if(fContent.Count >= 3)
						{
							IOUtils.WriteByte(writer,3);
							IOUtils.WriteUTF8WithShortLeng(writer,(string)fContent[2]);
						}
						if(fContent.Count >= 4)
						{
							IOUtils.WriteByte(writer,4);
							IOUtils.WriteUTF8WithShortLeng(writer,(string)fContent[3]);
						}
						if(fContent.Count >= 5)
						{
							IOUtils.WriteByte(writer,7);
							IOUtils.WriteInt16(writer,4);
							IOUtils.WriteInt32(writer,(int)fContent[4]);
						}
						if(fContent.Count >= 6)
						{
							IOUtils.WriteByte(writer,8);
							IOUtils.WriteInt16(writer,4);
							IOUtils.WriteInt32(writer,(int)fContent[5]);
						}
						if(fContent.Count >= 7)
						{
							IOUtils.WriteByte(writer,5);
							IOUtils.WriteUTF8WithShortLeng(writer,(string)fContent[6]);
						}
						break;
					// Item 0 goes out under tag 5. With no items, only the two header bytes are
					// sent.
					case Action.EMAIL_DELETE:
						if(fContent.Count >=1 )
						{
							IOUtils.WriteByte(writer,(byte) fContent.Count);
							IOUtils.WriteByte(writer,5);
							IOUtils.WriteUTF8WithShortLeng(writer,(string)fContent[0]);
						}
						break;
					case Action.EMAIL_MARK:
						if(fContent.Count >= 2)
						{
							IOUtils.WriteByte(writer,(byte)fContent.Count);
							IOUtils.WriteByte(writer,5);
							IOUtils.WriteUTF8WithShortLeng(writer,(string)fContent[0]);
							IOUtils.WriteByte(writer,3);
							// The bool in item 1 is sent under tag 3 as the string "1" or "0".
							string flag = ((bool)fContent[1]) ? "1" : "0";
							IOUtils.WriteUTF8WithShortLeng(writer,flag);
						}
						break;
					// Items 1 and 2 must be boxed ints; they go out as 4-byte fields under tags 9
					// and 10.
					case Action.EMAIL_RETRIEVE:
						if(fContent.Count >= 3)
						{
							IOUtils.WriteByte(writer,(byte)fContent.Count);
							IOUtils.WriteByte(writer,5);
							IOUtils.WriteUTF8WithShortLeng(writer,(string)fContent[0]);
							IOUtils.WriteByte(writer,9);
							IOUtils.WriteInt16(writer,4);
							IOUtils.WriteInt32(writer,(int)fContent[1]);
							IOUtils.WriteByte(writer,10);
							IOUtils.WriteInt16(writer,4);
							IOUtils.WriteInt32(writer,(int)fContent[2]);
						}
						break;
					case Action.EMAIL_SEARCH:
						if(fContent.Count >=1 )
						{
							// The first body byte is 7 when Keyword is non-empty and 8 otherwise,
							// in place of an item count. The keyword field with tag 6 appears only
							// in the first case.
							SearchInfo info = (SearchInfo)fContent[0];
							if(!AbstractStringResources.IsEmptyString(info.Keyword))
								IOUtils.WriteByte(writer,7);//There is keyword
							else
								IOUtils.WriteByte(writer,8);//There is no keyword
							IOUtils.WriteByte(writer,1);
							// Count, offset and the unread flag are sent as decimal strings, while
							// StartTime and EndTime go out as 4-byte fields.
							IOUtils.WriteUTF8WithShortLeng(writer,info.CurrentCount.ToString());//Count
							IOUtils.WriteByte(writer,2);
							IOUtils.WriteUTF8WithShortLeng(writer,info.CurrentOffset.ToString());//Offset
							IOUtils.WriteByte(writer,3);
							IOUtils.WriteUTF8WithShortLeng(writer,info.Unread ? "1" : "0");
							if(!AbstractStringResources.IsEmptyString(info.Keyword))
							{
								IOUtils.WriteByte(writer,6);
								IOUtils.WriteUTF8WithShortLeng(writer,info.Keyword);
							}
							IOUtils.WriteByte(writer,5);
							IOUtils.WriteUTF8WithShortLeng(writer,info.SubFolderID);
							IOUtils.WriteByte(writer,7);
							IOUtils.WriteInt16(writer,4);
							IOUtils.WriteInt32(writer,info.StartTime);
							IOUtils.WriteByte(writer,8);
							IOUtils.WriteInt16(writer,4);
							IOUtils.WriteInt32(writer,info.EndTime);
						}
						break;
					case Action.EMAIL_GET_ATTACHMENT:
						if(fContent.Count >=1 )
						{
							IOUtils.WriteByte(writer,(byte) fContent.Count);
							IOUtils.WriteByte(writer,5);
							IOUtils.WriteUTF8WithShortLeng(writer,(string)fContent[0]);
						}
						break;
					case Action.ERROR:
						break;

				}
			}
			catch(Exception e)
			{
				// Wraps every failure, including an InvalidCastException from a Content item of
				// the wrong type, so callers need to catch only OrganizerException.
				throw new OrganizerException("Encode failed",e);
			}
			finally
			{
				if(stream != null)
					stream.Close();
			}
			// ToArray still works after the MemoryStream has been closed in finally, so the bytes
			// can be taken here.
			return ((MemoryStream)stream).ToArray();
		}

		public static OrganizerPacket FromByte(byte[] data)
		{
			OrganizerPacket packet = new OrganizerPacket();
			Stream stream = new MemoryStream(data);
			try
			{
				BinaryReader reader = new BinaryReader(stream);
				// The header bytes are read straight from the stream. On empty data, ReadByte
				// returns -1, which the cast turns into 255.
				packet.fFolderIndex = (FolderIndex) ((byte)stream.ReadByte());
				packet.fAction = (Action)((byte)stream.ReadByte());
				Email email =null;
				int TotalMail = 0;
				switch(packet.fAction)
				{
					case Action.EMAIL_BROWSE://Browse Emails
						// Browse content ends up as the folder id, two Int32 values, the e-mail
						// count, the e-mails, the folder count and the folders. For example, two
						// e-mails and one folder give eight items.
						string folderID = IOUtils.ReadUTF8WithByteLeng(reader);
						packet.fContent.Add(folderID);
						packet.fContent.Add(IOUtils.ReadInt32(reader));
						packet.fContent.Add(IOUtils.ReadInt32(reader));
						TotalMail = IOUtils.ReadInt32(reader);
						packet.fContent.Add(TotalMail);
						for(int i =0;i<TotalMail;i++)
						{
							email= new Email();
							// Email and Folder read themselves from the same stream, so these
							// calls and the reader must consume bytes in exactly the reply's
							// order.
							email.FromNetworkStream(stream);
							// Each decoded e-mail gets the packet's folder index and the browsed
							// folder id as its parent.
							email.FolderIndex = packet.fFolderIndex;
							email.ParentFolderID = folderID;
							email.Type = EmailItemType.EMAIL;
							packet.fContent.Add(email);
						}
						TotalMail = 0;
						TotalMail= IOUtils.ReadInt32(reader);
						packet.fContent.Add(TotalMail);
						for(int i =0;i<TotalMail;i++)
						{
							Folder folder = new Folder();
							folder.FromNetworkStream(stream);
							folder.FolderIndex = packet.fFolderIndex;
							folder.ParentFolderID = folderID;
							folder.Type = EmailItemType.FOLDER;
							packet.fContent.Add(folder);
						}
						break;
					// Delete and mark replies carry nothing beyond the header, so their content
					// stays empty.
					case Action.EMAIL_DELETE:
						break;
					case Action.EMAIL_MARK:
						break;
					case Action.EMAIL_RETRIEVE:
						// The folder id is read only to move past it. Content is the byte that
						// follows it and one Email whose FolderIndex and ParentFolderID are left
						// unset.
						folderID = IOUtils.ReadUTF8WithByteLeng(reader);
						packet.fContent.Add(IOUtils.ReadByte(reader));
						email = new Email();
						email.FromNetworkStream(stream);
						packet.fContent.Add(email);
						break;
					case Action.EMAIL_SEARCH:
						// Content is the page's offset, the number of hits and the number of e-mails
						// in this page, followed by the e-mails. The folder id is kept only on each e-mail.
						folderID = IOUtils.ReadUTF8WithByteLeng(reader);//search folder name
						packet.fContent.Add(IOUtils.ReadInt32(reader));//search current offset
						packet.fContent.Add(IOUtils.ReadInt32(reader));//search total hits
						TotalMail = IOUtils.ReadInt32(reader);
						packet.fContent.Add(TotalMail);
						for(int i =0;i<TotalMail;i++)
						{
							email= new Email();
							email.FromNetworkStream(stream);
							email.FolderIndex = packet.fFolderIndex;
							email.ParentFolderID = folderID;
							email.Type = EmailItemType.EMAIL;
							packet.fContent.Add(email);
						}
						break;
					case Action.EMAIL_GET_ATTACHMENT:
						// Content is the attachment count, followed by attachments that each read
						// themselves from the stream.
						folderID = IOUtils.ReadUTF8WithByteLeng(reader);
						TotalMail = IOUtils.ReadInt32(reader);
						packet.fContent.Add(TotalMail);
						for(int i =0;i<TotalMail;i++)
						{
							EmailAttachment ea = new EmailAttachment(stream);
							packet.fContent.Add(ea);
						}
						break;
					case Action.ERROR:
						break;
				}
				
			}
			catch(Exception e)
			{
				// Truncated or malformed data surfaces here as an OrganizerException that holds
				// the original cause.
				throw new OrganizerException("Decode failed",e);
			}
			finally
			{
				if(stream != null)
					stream.Close();
			}
			return packet;
		}

	}
}
