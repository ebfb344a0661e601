/*
 * Encodes and decodes email protocol packets, each made of one action byte followed by a payload
 * that depends on the action. The constructors fill Content in a fixed order, and ToByte reads it
 * back by position. FromByte builds a packet from received bytes and fills Content with different
 * types per action: accounts, strings, a body, mails, a send result or a count. The two directions
 * differ: SEND_EMAIL encodes mails but decodes to a SendResult. Any failure in either direction is
 * rethrown as EmailException.
 */
using System;
using System.Collections;
using System.IO;

using Brinora.Telvonex.IO;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Email
{
	public class EmailPacket : IDataPacket
	{
		/// <summary>
		/// Untyped list whose meaning at each position depends on the action and on whether the
		/// packet was built for sending or decoded.
		/// </summary>
		private ArrayList fContent;
		private Action fAction;

		public IList Content
		{
			get
			{
				return fContent;
			}
		}
		public Action Action
		{
			get
			{
				return fAction;
			}
		}

		public EmailPacket(Action action, Email mail) 
			: this(action)
		{
			fContent.Add(mail);
		}

		/// <summary>
		/// Stored at positions 0 and 1; ToByte writes them as the start and end integers for the
		/// fetch actions.
		/// </summary>
		public EmailPacket(Action action, int cnt, int charCnt) 
			: this(action)
		{
			fContent.Add(cnt);
			fContent.Add(charCnt);
		}

		public EmailPacket(Action action, EmailAccount account) 
			: this(action)
		{
			fContent.Add(account);
		}

		public EmailPacket(Action action, EmailAccount account, AccountFieldType[] fields) 
			: this(action)
		{
			fContent.Add(account);
			fContent.Add(fields);
		}

		public EmailPacket(Action action)
			: this()
		{
			fAction = action;
		}

		/// <summary>
		/// Used by FromByte to create an empty packet whose action is filled in from the data.
		/// </summary>
		private EmailPacket()
		{
			fContent = new ArrayList();
		}

		public byte[] ToByte()
		{
			MemoryStream stream = new MemoryStream();

			try
			{
				stream.WriteByte((byte) fAction);
				switch (fAction)
				{
					case Action.DELETE_ACCOUNT:
						if (fContent.Count > 0 && fContent[0] is EmailAccount)
						{
							EmailAccount account = (EmailAccount) fContent[0];
							// Passes an empty field array, so the account is written with no field
							// list.
							account.ToStream(stream, new AccountFieldType[0]);
						}
						break;
					case Action.UPDATE_ACCOUNT:
						if (fContent.Count > 0 && fContent[0] is EmailAccount)
						{
							EmailAccount account = (EmailAccount) fContent[0];
							// A field array in the second position limits what is written to those
							// fields. A packet built from only an account has count 1 and uses the
							// full ToStream overload.
							if (fContent.Count > 1)
							{
								AccountFieldType[] fields = fContent[1] as AccountFieldType[];
								if (fields != null)
									account.ToStream(stream, fields);
								else
									account.ToStream(stream);
							}
							else
							{
								account.ToStream(stream);
							}
						}
						break;
					case Action.GET_MY_ACCOUNTS:
						break;
					case Action.DELETE_EMAIL:
						if (fContent.Count > 0 && fContent[0] is Email)
						{
							BinaryWriter writer = new BinaryWriter(stream);
							Email mail = (Email) fContent[0];
							IOUtils.WriteUTF8WithByteLeng(writer, mail.MailBox);
							IOUtils.WriteUTF8WithByteLeng(writer, mail.MailID);
						}
						break;
					case Action.GET_EMAIL_CONTENT:
						if (fContent.Count > 0 && fContent[0] is Email)
						{
							BinaryWriter writer = new BinaryWriter(stream);
							Email mail = (Email) fContent[0];
							IOUtils.WriteUTF8WithByteLeng(writer, mail.MailBox);
							IOUtils.WriteUTF8WithByteLeng(writer, mail.MailID);
							// Writes mailbox, mail ID, then the integers 0 and the mail's
							// FullLeng.
							IOUtils.WriteInt32(writer, 0);
							IOUtils.WriteInt32(writer, mail.FullLeng);
						}
						break;
					case Action.ON_PUSH_EMAIL:
						break;

					case Action.SEND_EMAIL:
						// Each item is cast to Email, so any other content raises an exception
						// that is rethrown as EmailException.
						foreach (object item in fContent)
						{
							Email mail = (Email) item;
							mail.ToNetWorkStream(stream);
						}
						break;
					case Action.SEND_WITH_ORIGINAL:
						{
							BinaryWriter writer = new BinaryWriter(stream);
							foreach (object item in fContent)
							{
								Email mail = (Email) item;							
								IOUtils.WriteUTF8WithByteLeng(writer, mail.OriginalMailID);
								mail.ToNetWorkStream(stream);
							}	
						}
						break;
					case Action.ON_NEW_EMAIL_FOR_ALL_ACCOUNTS:
					case Action.FETCH_EMAIL_FOR_ACCOUNTS:
						// Both integers are needed; with fewer items only the action byte is sent.
						if (fContent.Count > 1)
						{
							int start = (int)fContent[0];
							int end = (int)fContent[1];
							MoBinaryWriter writer = new MoBinaryWriter(stream);
							writer.WriteInt32(start);
							writer.WriteInt32(end);
						}
						break;
					case Action.START_EMAIL_SERVICE:
						{
							MoBinaryWriter writer = new MoBinaryWriter(stream);
							// A fixed string follows the action byte for this action.
							writer.WriteUTF8WithByteLen("2.8.0");
						}
						break;
					case Action.END_EMAIL_SERVICE:
						break;
					default:
						break;
				}
			}
			catch (Exception e)
			{
				throw new EmailException("Encode fail", e);
			}
			finally
			{
				// ToArray still returns the written bytes after a MemoryStream is closed.
				stream.Close();
			}
			return stream.ToArray();
		}

		public static EmailPacket FromByte(byte[] data)
		{
			EmailPacket ret = new EmailPacket();
			MemoryStream stream = new MemoryStream(data);
			try
			{
				ret.fAction = (Action) (byte) stream.ReadByte();
				switch (ret.fAction)
				{
					case Action.DELETE_ACCOUNT:
						// Accounts are read until the data runs out, each EmailAccount consuming
						// its own bytes.
						while (stream.Position < stream.Length)
						{
							ret.fContent.Add(new EmailAccount(stream));
						}
						break;
					case Action.UPDATE_ACCOUNT:
						while (stream.Position < stream.Length)
						{
							ret.fContent.Add(new EmailAccount(stream));
						}
						break;
					case Action.GET_MY_ACCOUNTS:
					case Action.START_EMAIL_SERVICE:
						while (stream.Position < stream.Length)
						{
							ret.fContent.Add(new EmailAccount(stream));
						}
						break;
					case Action.DELETE_EMAIL:
						{
							BinaryReader reader = new BinaryReader(stream);
							ret.fContent.Add(IOUtils.ReadUTF8WithByteLeng(reader));
							ret.fContent.Add(IOUtils.ReadUTF8WithByteLeng(reader));
						}
						break;
					case Action.GET_EMAIL_CONTENT:
						{
							MoBinaryReader reader = new MoBinaryReader(stream);
							// A flag byte of 1 means the rest is gzip-compressed. It is
							// decompressed into a new stream, and both reader and stream are
							// switched to it before the original reader is closed.
							if (reader.ReadByte() == (byte)1)
							{								
								MoBinaryReader tmp = reader;
								MemoryStream bigStream = new MemoryStream();
								GZipUtils.DecompressToStream(stream, bigStream);
								bigStream.Position = 0;
								reader = new MoBinaryReader(bigStream);
								stream = bigStream;	

								tmp.Close();
							}										

							ret.fContent.Add(reader.ReadUTF8WithByteLen());
							ret.fContent.Add(reader.ReadUTF8WithByteLen());
							EmailBody body = new EmailBody();
							// Read from stream, which after decompression is the decompressed copy
							// rather than the received bytes.
							body.FromNetWorkStream(stream);
							ret.fContent.Add(body);
						}
						break;
					case Action.ON_PUSH_EMAIL:
						{
							// Same compression flag as GET_EMAIL_CONTENT; mails are then read
							// until the stream ends.
							if (stream.ReadByte() == (byte) 1)
							{
								MemoryStream bigStream = new MemoryStream();
								GZipUtils.DecompressToStream(stream, bigStream);
								stream.Close();
								stream = bigStream;
								stream.Position = 0;
							}
							while (stream.Position < stream.Length)
							{
								Email mail = new Email();
								mail.FromNetWorkStream(stream);
								// Every pushed mail is marked unread regardless of what was
								// decoded.
								mail.Status = EmailStatus.UNREAD;
								ret.fContent.Add(mail);
							}
						}
						break;
					case Action.SEND_EMAIL:
					case Action.SEND_WITH_ORIGINAL:
						{
							// The reply is a single result byte.
							ret.fContent.Add((SendResult) (byte) stream.ReadByte());
						}
						break;
					case Action.ON_NEW_EMAIL_FOR_ALL_ACCOUNTS:
						{
							MoBinaryReader reader = new MoBinaryReader(stream);
							ret.fContent.Add(reader.ReadInt32());
						}
						break;
					case Action.CHANLLENGE:
						break;
				}
			}
			catch (Exception e)
			{
				throw (new EmailException("Decode failed", e));
			}
			finally
			{
				// Closes whichever stream is current, which is the decompressed one if compression
				// was used.
				stream.Close();
			}
			return ret;
		}

	}
}
