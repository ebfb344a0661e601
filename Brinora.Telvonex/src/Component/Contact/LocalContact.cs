/*
 * A contact stored on the device, built from a PocketOutlook Contact or from field strings, and
 * able to fill an Outlook Contact back. Its property setters store an empty string in place of
 * null and raise OnContactChanged. Equality prefers the ItemID link to the device store and falls
 * back to comparing names and email. ToStream and FromStream use a tagged format: a field count
 * byte, then a tag byte and a string for each field. FromStream accepts tags in any order and
 * skips unknown ones.
 */
using System;
using System.IO;
using InTheHand.WindowsMobile.PocketOutlook;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Data;
namespace Brinora.Telvonex.Component.Contact
{
    using Contact = InTheHand.WindowsMobile.PocketOutlook.Contact;

    public class LocalContact : ContactItem,IStorable
    {
        #region private constants
        /// <summary>keep the static LOGGER for this class</summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LocalContact));
        /// <summary>
        /// Written as the count byte by ToStream; it must equal the number of tag/value pairs
        /// written there, which is six.
        /// </summary>
        private const byte NUMBER_OF_FIELDS = 6;
        #endregion

        #region private properties
        /// <summary>the item id of this item in local storage</summary>
        private ItemId fItemID;
        private string fFirstName;
        private string fLastName;
        private string fEmailAddress;
        private string fMobileNumber;
        private string fHomeNumber;
        private string fOfficeNumber;
        #endregion

        #region public properties
        public ItemId ItemID
        {
            get { return fItemID; }
            set { fItemID = value; }
        }
        /// <summary>
        /// Fixed flags: a local contact cannot chat, can always be edited, reports NeedAppr as
        /// false and IsLocal as true.
        /// </summary>
        public override bool CanChat
        {
            get { return false; }
        }
        public override bool CanEdit
        {
            get { return true; }
        }
        public override bool NeedAppr
        {
            get { return false; }
        }
        public override bool IsLocal
        {
            get { return true; }
        }

        public override string LastName
        {
            get { return fLastName; }
            set 
            { 
                // Null becomes an empty string, so a field set through this property never reads
                // back as null. Each assignment, including those in constructors, raises
                // OnContactChanged.
                fLastName = value==null?"":value;
                OnContactChanged();
            }
        }
        public override string FirstName
        {
            get { return fFirstName; }
            set 
            { 
                fFirstName = value==null?"":value;
                OnContactChanged();
            }
        }
        public override string EmailAddress
        {
            get { return fEmailAddress; }
            set {
                fEmailAddress = value==null?"":value;
                OnContactChanged();
            }

        }
        public override string MobileNumber
        {
            get { return fMobileNumber; }
            set { 
                fMobileNumber = value==null?"":value;
                OnContactChanged();
            }
        }
        public override string HomeNumber
        {
            get { return fHomeNumber; }
            set { 
                fHomeNumber = value==null?"":value;
                OnContactChanged();
            }
        }
        public override string OfficeNumber
        {
            get { return fOfficeNumber; }
            set {
                fOfficeNumber = value==null?"":value;
                OnContactChanged();
            }
        }
        public override bool IsActive
        {
            get
            {
                return true;
            }
        }
        public override string DefaultDisplayName
        {
            get
            {
                return base.DefaultDisplayName;
            }
        }
        #endregion

        #region constructors
        internal LocalContact(Contact contact)
        {
            // Copies through the setters, so each field raises OnContactChanged. ItemID ties this
            // object to the Outlook entry it came from.
            LastName = contact.LastName;
            FirstName = contact.FirstName;
            HomeNumber = contact.HomeTelephoneNumber;
            OfficeNumber = contact.BusinessTelephoneNumber;
            MobileNumber = contact.MobileTelephoneNumber;
            EmailAddress = contact.Email1Address;
            ItemID = contact.ItemId;
        }

        /// <summary>
        /// Only names and email are set here; the three phone fields stay null and ItemID stays
        /// null.
        /// </summary>
        internal LocalContact(String firstName,
                          String lastName,
                          String emailAddr)
        {
            FirstName = firstName;
            LastName = lastName;
            EmailAddress = emailAddr;

        }

        internal LocalContact(String firstName,
                          String lastName,
                          String emailAddr,
                          String homeNum,
                          String officeNum,
                          String mobileNum)
        {
            FirstName = firstName;
            LastName = lastName;
            EmailAddress = emailAddr;
            HomeNumber = homeNum;
            OfficeNumber = officeNum;
            MobileNumber = mobileNum;
        }

        internal LocalContact(String firstName,
            String lastName,
            String emailAddr,
            String homeNum,
            String officeNum,
            String mobileNum,
            int itemID)
        {
            FirstName = firstName;
            LastName = lastName;
            EmailAddress = emailAddr;
            HomeNumber = homeNum;
            OfficeNumber = officeNum;
            MobileNumber = mobileNum;
            // The integer is wrapped in a new ItemId, which makes Equals compare by id when the
            // other side has one too.
            ItemID = new ItemId(itemID);
        }

        /// <summary>
        /// Leaves every field null until setters or FromStream fill them.
        /// </summary>
        internal LocalContact()
        {
        }
        #endregion
        #region public methods
        public override bool Equals(object obj)
        {
            LocalContact member = obj as LocalContact;
            if (member == null) return false;
            // When both sides have an ItemID, only the ids count: two entries with identical names
            // but ids 5 and 7 are unequal. If either side lacks an id, first name, last name and
            // email are compared instead.
            if (ItemID!=null&& member.ItemID != null) return ItemID.Equals(member.ItemID);
            return FirstName == member.FirstName && LastName == member.LastName && EmailAddress == member.EmailAddress;
        }
        public override int GetHashCode()
        {
            // Uses the ItemID hash when this object has an id, otherwise the hash of the base
            // Name.
            if (ItemID != null) return ItemID.GetHashCode();
            return Name.GetHashCode();
        }
        #endregion
#region Convert to and from outlook Contact
        /// <summary>
        /// Writes the six fields onto the given object and returns that same object; ItemID is not
        /// copied.
        /// </summary>
        internal Contact ToOutlookContact(Contact contact)
        {
            //assumed that the given contact object is empty
            contact.Email1Address = EmailAddress;
            contact.FirstName = FirstName;
            contact.LastName = LastName;
            contact.MobileTelephoneNumber = MobileNumber;
            contact.HomeTelephoneNumber = HomeNumber;
            contact.BusinessTelephoneNumber = OfficeNumber;

            return contact;
        }

        internal Contact ToOutlookContact()
        {
            // A fresh Contact, so the empty-object assumption of the overload holds.
            Contact newContact = new Contact();
            return ToOutlookContact(newContact);
        }
#endregion
        #region IStorable impl

        public int NumOfColumn
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public string TableName
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public int[] KeyIdx
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public string ColNameAt(int idx)
        {
            throw new Exception("The method or operation is not implemented."); 
        }

        public object DataAt(int idx)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void ToStream(Stream stream)
        {
            // Fails with ContactException before anything is written.
            if (stream == null || !stream.CanWrite)
                throw new ContactException("The given stream is null or not writable");

            // The writer is left undisposed, so the caller's stream stays open after this returns.
            BinaryWriter sw = new BinaryWriter(stream);
            IOUtils.WriteByte(sw, NUMBER_OF_FIELDS);
            // Fields are written in a fixed order: first name, last name, email, mobile, home,
            // office. A field never set may still be null here.
            IOUtils.WriteByte(sw, (byte)LocalContactEntryType.FIRST_NAME);
            IOUtils.WriteUTF8WithByteLeng(sw, fFirstName);
            IOUtils.WriteByte(sw, (byte)LocalContactEntryType.LAST_NAME);
            IOUtils.WriteUTF8WithByteLeng(sw, fLastName);
            IOUtils.WriteByte(sw, (byte)LocalContactEntryType.EMAIL);
            IOUtils.WriteUTF8WithByteLeng(sw, fEmailAddress);
            IOUtils.WriteByte(sw, (byte)LocalContactEntryType.MOBILE);
            IOUtils.WriteUTF8WithByteLeng(sw, fMobileNumber);
            IOUtils.WriteByte(sw, (byte)LocalContactEntryType.HOME);
            IOUtils.WriteUTF8WithByteLeng(sw, fHomeNumber);
            IOUtils.WriteByte(sw, (byte)LocalContactEntryType.OFFICE);
            IOUtils.WriteUTF8WithByteLeng(sw, fOfficeNumber);
        }

        /// <summary>
        /// Writes fields directly, bypassing the setters, so no null-to-empty conversion happens
        /// and OnContactChanged is not raised. Fields absent from the stream keep their previous
        /// values. For example, a count of 2 with tags EMAIL and HOME changes only those two
        /// fields.
        /// </summary>
        public void FromStream(Stream stream)
        {
            try
            {
                BinaryReader sr = new BinaryReader(stream);
                int numOfFields = sr.ReadByte();
                for (int i = 0; i < numOfFields; ++i)
                {
                    switch ((LocalContactEntryType)sr.ReadByte())
                    {
                        case LocalContactEntryType.FIRST_NAME:
                            fFirstName = IOUtils.ReadUTF8WithByteLeng(sr);
                            break;
                        case LocalContactEntryType.LAST_NAME:
                            fLastName = IOUtils.ReadUTF8WithByteLeng(sr);
                            break;
                        case LocalContactEntryType.EMAIL:
                            fEmailAddress = IOUtils.ReadUTF8WithByteLeng(sr);
                            break;
                        case LocalContactEntryType.MOBILE:
                            fMobileNumber = IOUtils.ReadUTF8WithByteLeng(sr);
                            break;
                        case LocalContactEntryType.HOME:
                            fHomeNumber = IOUtils.ReadUTF8WithByteLeng(sr);
                            break;
                        case LocalContactEntryType.OFFICE:
                            fOfficeNumber = IOUtils.ReadUTF8WithByteLeng(sr);
                            break;
                        default:
                            // An unknown tag still has its string read and dropped, so the next
                            // tag byte is read from the right position.
                            IOUtils.ReadUTF8WithByteLeng(sr);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the caller gets no exception and the contact
                // keeps whatever fields were read before the failure.
                if (Logger.IsErrorEnabled) Logger.Error("FromStream of Local Contact", e);
            }
        }
        #endregion
    }
}
