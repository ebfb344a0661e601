using System;
using System.Collections;
using System.Drawing;
using System.IO;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Organizer
{
	/// <summary>
	/// A mail of the desktop's Inbox or Sent Items, as the desktop sends it: stored in ORGANIZER_EMAIL, its body in
	/// ORGANIZER_EMAIL_BODY under the same key, and shown as a document.
	/// </summary>
	public class Email : AbstractEmailItem, IStorable, ISmartDocument
	{
		private static readonly Color HEADER_BACK = Color.FromArgb(0XE7E7E7);

		private string fMailID = "";
		private string fSubject = "";
		private string fSenderName = "";
		private string fSenderEmail = "";
		private string fTo = "";
		private string fCC = "";
		private int fSize;
		private bool fIsUnread;
		private Importance fImportance = Importance.NORMAL;
		private int fSentTime;
		private string fAttachments = "";
		private EmailBody fBody = EmailBody.CreateEmptyBody();

		public Email()
		{
		}

		public string Key { get { return fMailID; } }
		public string MailID { get { return fMailID; } set { fMailID = value == null ? "" : value; } }
		public string Subject { get { return fSubject; } }
		public string SenderName { get { return fSenderName; } }
		public string SenderEmail { get { return fSenderEmail; } }
		public string To { get { return fTo; } }
		public int SentTime { get { return fSentTime; } }
		public string Attachments { get { return fAttachments; } }
		public bool IsUnread { get { return fIsUnread; } set { fIsUnread = value; } }
		public bool IsIncoming { get { return fFolderIndex == FolderIndex.INBOX; } }

		public EmailBody Body
		{
			get { return fBody; }
			set
			{
				fBody = value == null ? EmailBody.CreateEmptyBody() : value;
				fBody.Key = Key;
			}
		}

		public bool IsEmptyBody { get { return AbstractStringResources.IsEmptyString(fBody.Content); } }
		public int FullLeng { get { return fBody.FullLeng; } }
		public bool Completed { get { return fBody.Completed; } }

		public Image GetIcon()
		{
			return ImageResources.INSTANCE.Get((fIsUnread ? "UNREAD_" : "") + fImportance + "_IMPORTANCE");
		}

		public bool HasAttachment()
		{
			return !AbstractStringResources.IsEmptyString(fAttachments);
		}

		public string GetDisplaySender()
		{
			return AbstractStringResources.IsEmptyString(fSenderName) ? fSenderEmail : fSenderName;
		}

		/// <summary>
		/// Takes the header fields of the given mail that differ; true if any did.
		/// </summary>
		public bool MergeChanges(Email other)
		{
			bool changed = fSubject != other.fSubject || fSenderName != other.fSenderName || fSenderEmail != other.fSenderEmail
				|| fTo != other.fTo || fCC != other.fCC || fIsUnread != other.fIsUnread || fImportance != other.fImportance
				|| fSentTime != other.fSentTime || fAttachments != other.fAttachments;
			fSubject = other.fSubject; fSenderName = other.fSenderName; fSenderEmail = other.fSenderEmail;
			fTo = other.fTo; fCC = other.fCC; fSize = other.fSize; fIsUnread = other.fIsUnread;
			fImportance = other.fImportance; fSentTime = other.fSentTime; fAttachments = other.fAttachments;
			return changed;
		}

		/// <summary>
		/// [u8 mailID][byte n]{[byte EmailFieldType][i16 len][value]}, then the body.
		/// </summary>
		public void FromNetworkStream(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			MailID = IOUtils.ReadUTF8WithByteLeng(reader);
			int n = IOUtils.ReadByte(reader);
			for (int i = 0; i < n; i++)
			{
				EmailFieldType type = (EmailFieldType)IOUtils.ReadByte(reader);
				byte[] value = reader.ReadBytes(System.Net.IPAddress.NetworkToHostOrder(reader.ReadInt16()));
				BinaryReader valueReader = new BinaryReader(new MemoryStream(value));
				switch (type)
				{
					case EmailFieldType.SUBJECT: fSubject = TextConverter.FromUTF8(value); break;
					case EmailFieldType.SENDER_NAME: fSenderName = TextConverter.FromUTF8(value); break;
					case EmailFieldType.SENDER_EMAIL: fSenderEmail = TextConverter.FromUTF8(value); break;
					case EmailFieldType.TO: fTo = TextConverter.FromUTF8(value); break;
					case EmailFieldType.CC: fCC = TextConverter.FromUTF8(value); break;
					case EmailFieldType.SIZE: fSize = IOUtils.ReadInt32(valueReader); break;
					case EmailFieldType.UNREAD: fIsUnread = TextConverter.FromUTF8(value) == Unread.ON; break;
					case EmailFieldType.IMPORTANCE: fImportance = (Importance)value[0]; break;
					case EmailFieldType.SENT_TIME: fSentTime = IOUtils.ReadInt32(valueReader); break;
					case EmailFieldType.ATTACHMENTS: fAttachments = TextConverter.FromUTF8(value); break;
				}
			}
			EmailBody body = new EmailBody();
			body.FromNetWorkStream(stream);
			Body = body;
		}

		#region IStorable Members
		public int NumOfColumn { get { return Constants.EMAIL_HEADER_DATA_COLUMNS.Length; } }
		public string TableName { get { return "ORGANIZER_EMAIL"; } }
		public int[] KeyIdx { get { return Constants.EMAIL_HEADER_KEYS; } }

		public string ColNameAt(int idx)
		{
			if (idx < NumOfColumn)
				return Constants.EMAIL_HEADER_DATA_COLUMNS[idx];
			throw new OrganizerException("Index out of bound: " + idx);
		}

		public object DataAt(int idx)
		{
			switch (idx)
			{
				case 0: return fMailID;
				case 1: return fSubject;
				case 2: return fSenderName;
				case 3: return fSenderEmail;
				case 4: return fTo;
				case 5: return fCC;
				case 6: return fSize;
				case 7: return fIsUnread;
				case 8: return fImportance;
				case 9: return fSentTime;
				case 10: return fAttachments;
				case 11: return FolderIndex;
				case 12: return ParentFolderID;
				default: throw new OrganizerException("Index out of bound: " + idx);
			}
		}

		public void ToStream(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			foreach (string s in new string[] { fMailID, fSubject, fSenderName, fSenderEmail, fTo, fCC, fAttachments, ParentFolderID })
				IOUtils.WriteUTF8WithShortLeng(writer, s);
			IOUtils.WriteInt32(writer, fSize);
			IOUtils.WriteInt32(writer, fSentTime);
			IOUtils.WriteByte(writer, (byte)(fIsUnread ? 1 : 0));
			IOUtils.WriteByte(writer, (byte)fImportance);
			IOUtils.WriteByte(writer, (byte)FolderIndex);
		}

		public void FromStream(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			fMailID = IOUtils.ReadUTF8WithShortLeng(reader);
			fSubject = IOUtils.ReadUTF8WithShortLeng(reader);
			fSenderName = IOUtils.ReadUTF8WithShortLeng(reader);
			fSenderEmail = IOUtils.ReadUTF8WithShortLeng(reader);
			fTo = IOUtils.ReadUTF8WithShortLeng(reader);
			fCC = IOUtils.ReadUTF8WithShortLeng(reader);
			fAttachments = IOUtils.ReadUTF8WithShortLeng(reader);
			ParentFolderID = IOUtils.ReadUTF8WithShortLeng(reader);
			fSize = IOUtils.ReadInt32(reader);
			fSentTime = IOUtils.ReadInt32(reader);
			fIsUnread = IOUtils.ReadByte(reader) != 0;
			fImportance = (Importance)IOUtils.ReadByte(reader);
			FolderIndex = (FolderIndex)IOUtils.ReadByte(reader);
			Type = EmailItemType.EMAIL;
			fBody.Key = fMailID;
		}
		#endregion

		#region ISmartDocument Members
		public bool SectionImmutable { get { return false; } }
		// the last header section: From, To, Date, [CC], [Attachments], Subject
		public int HeaderSectionIdx { get { return 3 + (AbstractStringResources.IsEmptyString(fCC) ? 0 : 1) + (HasAttachment() ? 1 : 0); } }

		public SmartDocSection[] GetDocSection()
		{
			ArrayList sections = new ArrayList();
			sections.Add(new SmartDocSection(StringResources.INST.Get("FROM") + ": " + GetDisplaySender() + " <" + fSenderEmail + ">", Color.Black, HEADER_BACK));
			sections.Add(new SmartDocSection(StringResources.INST.Get("TO") + ": " + fTo, Color.Black, HEADER_BACK));
			sections.Add(new SmartDocSection(StringResources.INST.Get("DATE") + ": " + TimeConverter.TimeStampToDateTime(fSentTime).ToString("g"), Color.Black, HEADER_BACK));
			if (!AbstractStringResources.IsEmptyString(fCC))
				sections.Add(new SmartDocSection(StringResources.INST.Get("CC") + ": " + fCC, Color.Black, HEADER_BACK));
			if (HasAttachment())
				sections.Add(new SmartDocSection(StringResources.INST.Get("ATTACHMENTS") + ": " + fAttachments, Color.Black, HEADER_BACK));
			sections.Add(new SmartDocSection(StringResources.INST.Get("SUBJECT") + ": " + fSubject, Color.Black, HEADER_BACK));
			sections.Add(new SmartDocSection(fBody.Content, Color.Black, Color.White));
			return (SmartDocSection[])sections.ToArray(typeof(SmartDocSection));
		}
		#endregion
	}
}
