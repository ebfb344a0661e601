/*
 * A mail: an incoming one pushed by the server, or one the user writes (draft, sent, delivered).
 * Network record: [u8 mailbox][u8 mailID][u16 subject][i32 date][byte priority][from][replyTo]
 * [byte n]{TO}[byte n]{CC}[byte n]{BCC} (EmailContact records)[byte n]{EmailAttachment}
 * [u8 originalMailBox][u8 originalMailID][EmailBody]. The stored row is the same header without
 * the body, followed by the status byte; the body is stored under the mail's key in its own table.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;

using Brinora.Telvonex.Data;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.Email
{
    public class Email : ISmartListEntry, ISmartDocument, IComponentPreviewEntry, IStorable
    {
        private string fMailBox = "", fMailID, fSubject = "";
        private string fOriginalMailBox = "", fOriginalMailID = "";
        private DateTime fDate = DateTime.Now;
        private Priority fPriority = Priority.NORMAL;
        private EmailStatus fStatus = EmailStatus.DRAFT;
        private EmailContact fFrom = new EmailContact("", ""), fReplyTo = new EmailContact("", "");
        private ArrayList fTOs = new ArrayList(), fCCs = new ArrayList(), fBCCs = new ArrayList(), fAttachments = new ArrayList();
        private EmailBody fBody = new EmailBody();

        public Email()
        {
            // a mail written here has an ID of its own until the server knows it
            MailID = "L" + Guid.NewGuid().ToString("N");
        }

        public Email(EmailAccount from)
            : this(from.EmailAddr, from.ToEmailContact())
        {
        }

        public Email(string mailBox, EmailContact from)
            : this()
        {
            MailBox = mailBox;
            From = from;
        }

        #region properties

        public string Key
        {
            get { return fMailID; }
        }

        public string MailID
        {
            get { return fMailID; }
            set { fMailID = (value == null) ? "" : value; fBody.Key = fMailID; }
        }

        public string MailBox
        {
            get { return fMailBox; }
            set { fMailBox = (value == null) ? "" : value; }
        }

        public string Subject
        {
            get { return fSubject; }
            set { fSubject = (value == null) ? "" : value; }
        }

        public DateTime Date
        {
            get { return fDate; }
            set { fDate = value; }
        }

        public Priority Priority
        {
            get { return fPriority; }
        }

        public EmailStatus Status
        {
            get { return fStatus; }
            set { fStatus = value; }
        }

        public EmailContact From
        {
            get { return fFrom; }
            set { fFrom = (value == null) ? new EmailContact("", "") : value; }
        }

        public EmailContact ReplyTo
        {
            get { return fReplyTo; }
        }

        public ICollection TOs { get { return fTOs; } }
        public ICollection CCs { get { return fCCs; } }
        public ICollection BCCs { get { return fBCCs; } }
        public ICollection Attachments { get { return fAttachments; } }

        public EmailBody Body
        {
            get { return fBody; }
        }

        public string OriginalMailBox
        {
            get { return fOriginalMailBox; }
            set { fOriginalMailBox = (value == null) ? "" : value; }
        }

        public string OriginalMailID
        {
            get { return fOriginalMailID; }
            set { fOriginalMailID = (value == null) ? "" : value; }
        }

        public int FullLeng
        {
            get { return fBody.FullLeng; }
        }

        public bool Completed
        {
            get { return fBody.Completed; }
        }

        public bool IsUnread
        {
            get { return fStatus == EmailStatus.UNREAD; }
        }

        public bool IsDraft
        {
            get { return fStatus == EmailStatus.DRAFT; }
        }

        public bool IsIncoming
        {
            get { return fStatus == EmailStatus.UNREAD || fStatus == EmailStatus.READ || fStatus == EmailStatus.REPLIED; }
        }

        /// <summary>
        /// Sent from the phone, not yet confirmed by the server.
        /// </summary>
        public bool ToBeDelivered
        {
            get { return fStatus == EmailStatus.SENT; }
        }

        public bool IsErroneous
        {
            get { return fStatus >= EmailStatus.RETRIEVE_ATTACHMENT_ERR; }
        }

        /// <summary>
        /// Written here and sent, whatever became of it.
        /// </summary>
        public bool IsSent
        {
            get { return !IsIncoming && !IsDraft; }
        }

        #endregion

        #region recipients and attachments

        public void AddTO(EmailContact contact) { fTOs.Add(contact); }
        public void AddCC(EmailContact contact) { fCCs.Add(contact); }
        public void AddBCC(EmailContact contact) { fBCCs.Add(contact); }
        public void ClearTOs() { fTOs.Clear(); }
        public void ClearCCs() { fCCs.Clear(); }
        public void ClearBCCs() { fBCCs.Clear(); }
        public int NumOfTO() { return fTOs.Count; }
        public EmailContact GetTO(int idx) { return (EmailContact)fTOs[idx]; }
        public void AddAttachment(EmailAttachment attachment) { fAttachments.Add(attachment); }
        public EmailAttachment GetAttachment(int idx) { return (EmailAttachment)fAttachments[idx]; }
        public void ClearAttachments() { fAttachments.Clear(); }

        #endregion

        #region streams

        internal void ToNetWorkStream(Stream stream)
        {
            WriteHeader(stream);
            fBody.ToNetWorkStream(stream);
        }

        internal void FromNetWorkStream(Stream stream)
        {
            ReadHeader(stream);
            fBody.FromNetWorkStream(stream);
        }

        public void ToStream(Stream stream)
        {
            WriteHeader(stream);
            stream.WriteByte((byte)fStatus);
        }

        public void FromStream(Stream stream)
        {
            ReadHeader(stream);
            fStatus = (EmailStatus)stream.ReadByte();
        }

        private void WriteHeader(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            IOUtils.WriteUTF8WithByteLeng(writer, fMailBox);
            IOUtils.WriteUTF8WithByteLeng(writer, fMailID);
            IOUtils.WriteUTF8WithShortLeng(writer, fSubject);
            IOUtils.WriteInt32(writer, TimeConverter.DateTimeToTimeStamp(fDate));
            writer.Write((byte)fPriority);
            writer.Flush();
            fFrom.ToStream(stream);
            fReplyTo.ToStream(stream);
            foreach (ArrayList contacts in new ArrayList[] { fTOs, fCCs, fBCCs })
            {
                stream.WriteByte((byte)contacts.Count);
                foreach (EmailContact contact in contacts)
                    contact.ToStream(stream);
            }
            stream.WriteByte((byte)fAttachments.Count);
            foreach (EmailAttachment attachment in fAttachments)
                attachment.ToStream(stream);
            IOUtils.WriteUTF8WithByteLeng(writer, fOriginalMailBox);
            IOUtils.WriteUTF8WithByteLeng(writer, fOriginalMailID);
            writer.Flush();
        }

        private void ReadHeader(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            fMailBox = IOUtils.ReadUTF8WithByteLeng(reader);
            MailID = IOUtils.ReadUTF8WithByteLeng(reader);
            fSubject = IOUtils.ReadUTF8WithShortLeng(reader);
            fDate = TimeConverter.TimeStampToDateTime(IOUtils.ReadInt32(reader));
            fPriority = (Priority)reader.ReadByte();
            fFrom = new EmailContact(stream);
            fReplyTo = new EmailContact(stream);
            foreach (ArrayList contacts in new ArrayList[] { fTOs, fCCs, fBCCs })
            {
                contacts.Clear();
                for (int n = reader.ReadByte(); n > 0; n--)
                    contacts.Add(new EmailContact(stream));
            }
            fAttachments.Clear();
            for (int n = reader.ReadByte(); n > 0; n--)
                fAttachments.Add(new EmailAttachment(stream));
            fOriginalMailBox = IOUtils.ReadUTF8WithByteLeng(reader);
            fOriginalMailID = IOUtils.ReadUTF8WithByteLeng(reader);
        }

        #endregion

        #region IStorable

        public int NumOfColumn
        {
            get { return Constants.EMAIL_HEADER_DATA_COLUMNS.Length; }
        }

        public string TableName
        {
            get { return Constants.EMAIL_HEADER_TABLE_NAME; }
        }

        public int[] KeyIdx
        {
            get { return Constants.EMAIL_HEADER_KEYS; }
        }

        public string ColNameAt(int idx)
        {
            return Constants.EMAIL_HEADER_DATA_COLUMNS[idx];
        }

        public object DataAt(int idx)
        {
            switch (idx)
            {
                case 0: return fMailBox;
                case 1: return fMailID;
                case 2: return fSubject;
                case 3: return TimeConverter.DateTimeToTimeStamp(fDate);
                case 4: return (byte)fPriority;
                case 5: return fFrom.Address;
                case 6: return fReplyTo.Address;
                case 7: return Utils.ContactsToShortString(fTOs);
                case 8: return Utils.ContactsToShortString(fCCs);
                case 9: return Utils.ContactsToShortString(fBCCs);
                case 10: return Utils.AttachmentsToString(fAttachments);
                default: throw new EmailException("Index out of bound: " + idx);
            }
        }

        #endregion

        #region ISmartListEntry, IComponentPreviewEntry

        public Image Icon
        {
            get { return ImageResources.INSTANCE.Get(fStatus.ToString()); }
        }

        public Image SecondaryIcon
        {
            get { return AbstractImageResources.EMPTY_IMAGE; }
        }

        public int NumOfTextLines
        {
            get { return 2; }
        }

        /// <summary>
        /// The sender of an incoming mail, else its recipients; then the subject.
        /// </summary>
        public string LineTextAt(int index)
        {
            if (index == 1)
                return fSubject;
            if (IsIncoming)
                return AbstractStringResources.IsEmptyString(fFrom.Name) ? fFrom.Address : fFrom.Name;
            return StringResources.INSTANCE.Get("TO") + ": " + Utils.ContactsToShortString(fTOs);
        }

        public Color LineForeColorAt(int index)
        {
            return IsErroneous ? Color.Red : Color.Black;
        }

        public string AdditionalInfoText
        {
            get { return TimeConverter.IsToday(fDate) ? TimeConverter.DateTimeToHourMinString(fDate) : TimeConverter.DateTimeToMonthDayString(fDate); }
        }

        public Color AdditionalInfoForeColor
        {
            get { return Color.Black; }
        }

        public bool IsCheckable
        {
            get { return true; }
        }

        public int CompareTo(object obj)
        {
            Email mail = obj as Email;
            if (mail == null)
                return -1;
            int ret = fDate.CompareTo(mail.fDate);
            return ret != 0 ? ret : fMailID.CompareTo(mail.fMailID);
        }

        #endregion

        #region ISmartDocument

        public bool SectionImmutable
        {
            get { return true; }
        }

        public int HeaderSectionIdx
        {
            get { return 0; }
        }

        public SmartDocSection[] GetDocSection()
        {
            StringResources s = StringResources.INSTANCE;
            StringBuilder header = new StringBuilder();
            header.Append(s.Get("FROM")).Append(": ").Append(Utils.ContactsToLongString(new EmailContact[] { fFrom })).Append("\n");
            header.Append(s.Get("TO")).Append(": ").Append(Utils.ContactsToLongString(fTOs)).Append("\n");
            if (fCCs.Count > 0)
                header.Append(s.Get("CC")).Append(": ").Append(Utils.ContactsToLongString(fCCs)).Append("\n");
            header.Append(s.Get("DATE")).Append(": ").Append(fDate.ToString("g")).Append("\n");
            header.Append(s.Get("SUBJECT")).Append(": ").Append(fSubject);
            if (fAttachments.Count > 0)
                header.Append("\n").Append(s.Get("ATTACHMENTS")).Append(": ").Append(Utils.AttachmentsToString(fAttachments));
            return new SmartDocSection[] {
                new SmartDocSection(header.ToString(), Color.Black, Color.LightGray),
                new SmartDocSection(fBody.Content, Color.Black, Color.White)
            };
        }

        #endregion
    }
}
