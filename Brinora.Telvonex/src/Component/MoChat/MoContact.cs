/*
 * Holds one contact's profile fields and moves them through a compact binary form. FromStream
 * reads an id, an account name and a list of typed fields, and records which fields actually
 * arrived. MergeChange then copies only those arrived fields onto an existing contact with the
 * same account name, and notifies the item adapters. The same object also supplies table rows
 * through DataAt, and gives ordering and equality for collections. The three nested adapters share
 * the contact's state, so every view reads the current values.
 */
using System;

using Brinora.Telvonex.Data;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.IO;

using System.Drawing;
using System.Collections;
using System.IO;

using Brinora.Telvonex.Component.Chat;
using Brinora.Telvonex.Component.Contact;

namespace Brinora.Telvonex.Component.MoChat
{
    /// <summary>
    /// Equality and hashing use only the account name. Ordering (CompareTo) puts online contacts
    /// before offline ones, then sorts by full name.
    /// </summary>
    public class MoContact : IChatUIR, IStorable, IComparable
    {
        /// <summary>
        /// The field set ToStream writes when no list is given. It covers every field that
        /// WriteField and FromStream handle, so a full round trip loses none of them. Address
        /// appears here but not in DataAt's column list.
        /// </summary>
        private readonly static UIRFieldType[] UIR_FULL_FIELDS = new UIRFieldType[]{  UIRFieldType.PWD, UIRFieldType.PRESENCE
                                                                                     ,UIRFieldType.NICK, UIRFieldType.FULL_NAME, UIRFieldType.EMAIL, UIRFieldType.ADDRESS
                                                                                     ,UIRFieldType.PHONE, UIRFieldType.HOMEPAGE, UIRFieldType.GENDER, UIRFieldType.BIRTHDAY
                                                                                     ,UIRFieldType.HAS_PICTURE};
        private int                 fUirID;
        private String              fAccntName;
        private ApproveStatus       fApprStatus;
        private ContactPresence     fPresence;
        private String              fNick;
        private String              fFullName;
        private String              fEmail;
        private String              fAddr;
        private String              fPhone;
        private String              fHomepage;
        private Gender              fGender;
        private String              fBirthday;
        private String              fShortAccnt;
        private Image               fPortrait;
        private bool                fHasPicture;

        
        /// <summary>
        /// One flag per UIRFieldType, indexed by the enum's integer value. FromStream sets a flag,
        /// and MergeChange later reads it to decide which fields to copy. Any field type whose
        /// value is 25 or more would make the indexer throw ArgumentOutOfRangeException.
        /// </summary>
        private BitArray fFieldRecved;

        public MoContact() : this("")
        {
        }
        public Image Portrait{
            get { return fPortrait;}
            // A null assignment is ignored, so a set portrait cannot be cleared through this
            // setter. MergeChange clears it directly when picture information arrives.
            set { if(value == null) return;
                  fPortrait = value;
            }
        }

        public bool HasPicture
        {
            get { return fHasPicture; }
        }

        public int UirID
        {
            get { return fUirID; }
        }
        public String ShortAccnt
        {
            get
            {
                // The part before '@' is computed once and cached; ID's setter resets the cache.
                // With no '@', the cache stays null and null is returned, so the search runs again
                // on each call.
                if (fShortAccnt == null)
                {
                    int pos = AccntName.IndexOf('@');
                    if (pos != -1)
                    {
                        fShortAccnt = AccntName.Substring(0, pos);
                    }
                }
                return fShortAccnt;
            }
        }

        public MoContact(String accntName)
        {
            // Sized to take each UIRFieldType value as an index. All flags start false, so a new
            // contact counts as having received nothing.
            fFieldRecved = new BitArray(25);
            fUirID      = 0;
            
            fPresence   = ContactPresence.OFFLINE;
            fGender     = Gender.UNKNOWN;
            // A new contact starts offline, with unknown gender, waiting for approval, and with id
            // 0 (invalid, see IsUIRIDValid).
            fApprStatus = ApproveStatus.WAITING_APPROVAL;

            fAccntName = accntName;
            
            // All text fields start as empty strings rather than null, so comparisons and
            // serialization such as FullName.CompareTo do not meet null on a fresh instance.
            FullName = fNick = fEmail = fAddr = fPhone = fHomepage = fBirthday = "";
            
            fHasPicture = false;

            // The adapters are created last because they hold this instance. Each view then reads
            // live values instead of a copy.
            fChatCntcAdapter = new ChatContactAdapter(this,"_My$Cntc");
            fCntcItemAdapter = new ContactItemAdapter(this);
            fSearchCntcItemAdapter = new SearchResultContactItemAdapter(this);
        }
        public String AccntName
        {
            get { return fAccntName; }
        }
        public String FullName
        {
            get { return fFullName; }
            // Null is turned into an empty string here. The Phone, Email and HomePage setters
            // below do the same, but the Birthday and Nick setters store the value as given.
            set { fFullName = value == null ? "":value; }
        }
        public String Phone
        {
            get { return fPhone; }
            set { fPhone = value == null ? "":value; }
        }
        public String Email
        {
            get { return fEmail; }
            set { fEmail = value == null ? "" : value; }
        }
        public String HomePage
        {
            get { return fHomepage; }
            set { fHomepage = value == null ? "":value; }
        }
        public Gender Gender
        {
            get { return fGender; }
            set { fGender = value; }
        }
        public String Birthday
        {
            get { return fBirthday; }
            set { fBirthday = value; }
        }

        public ApproveStatus ApprStatus
        {
            get { return fApprStatus; }
            set { fApprStatus = value; }
        }

        private ChatContactAdapter fChatCntcAdapter;

        public ChatContactAdapter ChatCnctAdapter
        {
            get{
                    return fChatCntcAdapter;
               }
        }

        private ContactItemAdapter fCntcItemAdapter;

        public ContactItemAdapter CnctItemAdapter
        {
            get
            {
                return fCntcItemAdapter;
            }
        }

        private SearchResultContactItemAdapter fSearchCntcItemAdapter;

        public SearchResultContactItemAdapter SearchCntcItemAdapter
        {
            get
            {
                return fSearchCntcItemAdapter;
            }
        }

        public bool IsUIRIDValid
        {
            get
            {
                // Zero is the "no id yet" marker. The constructor sets it, and MergeChange
                // replaces it only while it is still zero.
                return fUirID != 0;
            }
        }


        public bool HasDetails(){
            // Returns false only when name, birthday, email, homepage, phone and nick are all
            // empty and gender is unknown. Address, presence and picture are not considered.
            if (  AbstractStringResources.IsEmptyString(FullName)
                &&AbstractStringResources.IsEmptyString(Birthday)
                &&AbstractStringResources.IsEmptyString(Email)
                &&Gender == Gender.UNKNOWN
                &&AbstractStringResources.IsEmptyString(HomePage)
                &&AbstractStringResources.IsEmptyString(Phone)
                &&AbstractStringResources.IsEmptyString(Nick)
                )
                return false;
            return true;
        }

        private void SetFieldRecved(UIRFieldType type)
        {
            fFieldRecved[(int)type]  = true;
        }

        private bool GetFieldRecved(UIRFieldType type)
        {
            return fFieldRecved[(int)type];
        }

        // implementation of IStorable
        public int NumOfColumn
        {
            // The column count comes from the shared constants. DataAt itself answers indexes 0 to
            // 12 and returns null for any other.
            get { return Constants.MOCHAT_DATA_COLUMNS.Length; }
        }

        public String TableName
        {
            get { return Constants.MOCHAT_UIR_TABLE; }
        }

        public int[] KeyIdx
        {
            get { return Constants.MOCHAT_UIR_PRIMARY_KEY;  }
        }

        public String ColNameAt(int idx)
        {
            return Constants.MOCHAT_DATA_COLUMNS[idx];
        }

        public Object DataAt(int idx)
        {
            // The index order here is the row layout: id, account, approval, presence, nick, full
            // name, email, address, phone, homepage, gender, birthday, has-picture. Enum members
            // are returned as enum values, not converted to numbers.
            switch (idx)
            {
                case 0                               : return fUirID;
                case 1                               : return fAccntName;
                case 2                               : return fApprStatus;
                case 3                               : return fPresence;
                case 4                               : return fNick;
                case 5                               : return fFullName;
                case 6                               : return fEmail;
                case 7                               : return fAddr;
                case 8                               : return fPhone;
                case 9                               : return fHomepage;
                case 10                              : return fGender;
                case 11                              : return fBirthday;
                case 12                              : return fHasPicture;
                default                              : return null;
            }
        }

        public void ToStream(Stream stream)
        {
            ToStream(stream, UIR_FULL_FIELDS);
        }

        public void ToStream(Stream stream, UIRFieldType[] fields)
        {
            MoBinaryWriter writer = new MoBinaryWriter(stream);
            // A fixed leading byte. FromStream reads it and does not check its value.
            writer.WriteByte(9);
            writer.WriteInt32(fUirID);
            writer.WriteUTF8WithByteLen(fAccntName);

            // The field count is written as one byte, so a list longer than 255 entries would
            // wrap. Each field is then written by WriteField as a type byte followed by a string.
            writer.WriteByte((byte)fields.Length);
            for(int i = 0; i < fields.Length; i++){
                WriteField(writer, fields[i]);
            }
        }

        public void FromStream(Stream stream)
        {
            MoBinaryReader reader = new MoBinaryReader(stream);
            // The leading byte written by ToStream is consumed and discarded.
            reader.ReadByte();
            fUirID = reader.ReadInt32();
            fAccntName = reader.ReadUTF8WithByteLen();
            
            
            // Each field arrives as a type byte plus a short-length UTF-8 string. Enum fields are
            // carried as decimal text. For example, a gender stored as byte 2 travels as "2" and
            // is parsed back with Byte.Parse. Text that is not a number makes Byte.Parse throw a
            // FormatException.
            int numField = reader.ReadByte();
            for(int i = 0; i < numField; i++){
                UIRFieldType field = (UIRFieldType)reader.ReadByte();
                switch (field){
                    case UIRFieldType.ADDRESS        : fAddr = reader.ReadUTF8WithShortLen();
                                                       break;
                    case UIRFieldType.PWD            : fApprStatus = (ApproveStatus)Byte.Parse(reader.ReadUTF8WithShortLen());
                                                       break;
                    case UIRFieldType.BIRTHDAY       : fBirthday = reader.ReadUTF8WithShortLen();
                                                       break;
                    case UIRFieldType.EMAIL          : fEmail = reader.ReadUTF8WithShortLen();
                                                       break;
                    case UIRFieldType.FULL_NAME      : fFullName = reader.ReadUTF8WithShortLen();
                                                       break;
                    case UIRFieldType.GENDER         : fGender = (Gender)Byte.Parse(reader.ReadUTF8WithShortLen());
                                                       break;
                    case UIRFieldType.HOMEPAGE       : fHomepage = reader.ReadUTF8WithShortLen();
                                                       break;
                    case UIRFieldType.NICK           : fNick = reader.ReadUTF8WithShortLen();
                                                       break;
                    case UIRFieldType.PHONE          : fPhone = reader.ReadUTF8WithShortLen();
                                                       break;
                    case UIRFieldType.PRESENCE       : fPresence = (ContactPresence)Byte.Parse(reader.ReadUTF8WithShortLen());
                                                       break;
                    case UIRFieldType.HAS_PICTURE    : String presence = reader.ReadUTF8WithShortLen();
                                                       // Only the exact text "1" means a picture exists;
                                                       // any other value counts as no picture.
                                                       if (presence.Equals("1"))
                                                          fHasPicture = true;
                                                       else
                                                          fHasPicture = false;
                                                       break;
                    // An unknown field type still has its string read, so the stream stays aligned
                    // for the next field. The continue skips SetFieldRecved, so MergeChange never
                    // copies such a field.
                    default                          : reader.ReadUTF8WithShortLen();
                                                       continue;
                                                       
                }
                SetFieldRecved(field);
            }
        }
        /// <summary>
        /// Writes the type byte before the switch. A type with no case here is left as a bare type
        /// byte with no string after it.
        /// </summary>
        private void WriteField(MoBinaryWriter writer, UIRFieldType field)
        {
            writer.WriteByte((byte)field);
            switch (field){
                case UIRFieldType.ADDRESS        : writer.WriteUTF8WithShortLen(fAddr);
                                                   break;
                case UIRFieldType.PWD            : writer.WriteUTF8WithShortLen(((byte)fApprStatus).ToString());
                                                   break;
                case UIRFieldType.BIRTHDAY       :writer.WriteUTF8WithShortLen(fBirthday);
                                                 break;
                case UIRFieldType.EMAIL          :writer.WriteUTF8WithShortLen(fEmail);
                                                   break;
                case UIRFieldType.FULL_NAME      :writer.WriteUTF8WithShortLen(fFullName);
                                                   break;
                case UIRFieldType.GENDER         :writer.WriteUTF8WithShortLen(((byte)fGender).ToString());
                                                   break;
                case UIRFieldType.HOMEPAGE       :writer.WriteUTF8WithShortLen(fHomepage);
                                                   break;
                case UIRFieldType.NICK           :writer.WriteUTF8WithShortLen(fNick);
                                                   break;
                case UIRFieldType.PHONE          :writer.WriteUTF8WithShortLen(fPhone);
                                                   break;
                case UIRFieldType.PRESENCE       :writer.WriteUTF8WithShortLen(((byte)fPresence).ToString());
                                                   break;
                case UIRFieldType.HAS_PICTURE    :writer.WriteUTF8WithShortLen((fHasPicture) ? "1":"0");
                                                   break;
            }
            return;
        }

        public String ID
        {
            get { return fAccntName; }
            // Changing the account name resets the cached short name. It also changes the result
            // of Equals and GetHashCode for this instance.
            set { fAccntName = value; fShortAccnt = null; }
        }

        public String ShortID
        {
            get { return ShortAccnt; }
        }

        // the input uir should be the same as this instance
        public void MergeChange(IChatUIR uir)
        {
            // Does nothing unless the argument is a MoContact with an equal account name.
            MoContact contact = uir as MoContact;

            if ((contact != null) && (fAccntName == contact.fAccntName))
            {
                // An id already held is kept. Only a contact that still has the zero id takes the
                // incoming one.
                if (fUirID == 0)
                {
                    fUirID = contact.fUirID;
                }
                // A field is copied only when the source contact actually read it from a stream. A
                // partial update, such as presence alone, therefore leaves every other field
                // untouched.
                if (contact.GetFieldRecved(UIRFieldType.NICK))
                    fNick = contact.fNick;
                if (contact.GetFieldRecved(UIRFieldType.FULL_NAME))
                    fFullName = contact.fFullName;
                if (contact.GetFieldRecved(UIRFieldType.PRESENCE))
                    fPresence = contact.fPresence;
                if (contact.GetFieldRecved(UIRFieldType.PWD))
                    fApprStatus = contact.fApprStatus;
                if (contact.GetFieldRecved(UIRFieldType.ADDRESS))
                    fAddr = contact.fAddr;
                if (contact.GetFieldRecved(UIRFieldType.BIRTHDAY))
                    fBirthday = contact.fBirthday;
                if (contact.GetFieldRecved(UIRFieldType.EMAIL))
                    fEmail = contact.fEmail;
                if (contact.GetFieldRecved(UIRFieldType.GENDER))
                    fGender = contact.fGender;
                if (contact.GetFieldRecved(UIRFieldType.HOMEPAGE))
                    fHomepage = contact.fHomepage;
                if (contact.GetFieldRecved(UIRFieldType.PHONE))
                    fPhone = contact.fPhone;
                if (contact.GetFieldRecved(UIRFieldType.HAS_PICTURE))
                {
                    fHasPicture = contact.fHasPicture;
                    // New picture information makes the cached portrait stale, so it is dropped.
                    fPortrait = null;
                }
                // Only the two item adapters are notified; the chat adapter is not called here.
                fCntcItemAdapter.FireContactChanged();
                fSearchCntcItemAdapter.FireContactChanged();
            }
        }

        public String Nick
        {
            get { return fNick; }
            set { fNick = value; }
        }

        public ContactPresence Presence
        {
            get { return fPresence; }
            set { fPresence = value; }
        }

        public AccountType Type
        {
            get { return AccountType.MOCHAT; }
            // The setter is a no-op; the type is always MOCHAT.
            set {}
        }

        public class ChatContactAdapter : ChatContact
        {
            public override string ShortID
            {
                get
                {
                     return Adaptee.ShortAccnt;
                }
            }
            public MoContact Adaptee
            {
                // Casts the contact held by the ChatContact base class back to MoContact.
                get { return (MoContact)fContactUIR; }
            }
            public override ApproveStatus ApprStatus
            {
                get { return Adaptee.ApprStatus; }
            }

            public ChatContactAdapter(MoContact contact,String ownerAccountKey) : base (contact, ownerAccountKey)
            {}
        }
        public int CompareTo(object obj)
        {
            MoContact contact = obj as MoContact;
            if (contact != null)
            {
                // When both contacts are on the same side of online/offline, the full name
                // decides. Otherwise the online one sorts first. Example: if this contact is
                // offline and the other is online, the result is 1, so this one goes after. A null
                // or non-MoContact argument gives -1.
                if ( ( (Presence != ContactPresence.OFFLINE) && (contact.Presence != ContactPresence.OFFLINE ) )
                    ||((Presence == ContactPresence.OFFLINE ) && (contact.Presence == ContactPresence.OFFLINE)) )
                {
                   return fFullName.CompareTo(contact.fFullName);
                }
                else
                {
                    if (Presence == ContactPresence.OFFLINE) return 1;
                    else return -1;
                }
            }
            else return -1;
        }
        public override bool Equals(object obj)
        {
            MoContact contact = obj as MoContact;
            return (contact != null) && String.Equals(fAccntName, contact.fAccntName);
        }

        public override int GetHashCode()
        {
            // Uses the same field as Equals, so equal contacts get equal hash codes. It reads
            // fAccntName without a null check.
            return fAccntName.GetHashCode();
        }

        /// <summary>
        /// Shows a MoContact in the contact list. Full name is exposed as FirstName, and the fields
        /// this protocol lacks (last name, home and office numbers) are empty with setters that
        /// ignore input. CanEdit is always false.
        /// </summary>
        public class ContactItemAdapter : ContactItem, IComparable
        {
            private MoContact   fAdapee;
            public MoContact Adaptee
            {
                get { return fAdapee; }
            }
            public override System.Drawing.Image Portrait
            {
                get{ return fAdapee.Portrait; }
            }

            public override bool HasPicture
            {
                get { return fAdapee.HasPicture; }
            }
            public override bool CanChat
            {
                // Chat is allowed only once the approval status is APPROVED.
                get { return fAdapee.ApprStatus == ApproveStatus.APPROVED; }
            }
            public override bool CanEdit
            {
                get { return false; }
            }
            public override bool NeedAppr
            {
                // True only while the status is TO_BE_APPROVED, meaning this side still has to
                // answer the request.
                get { return fAdapee.ApprStatus == ApproveStatus.TO_BE_APPROVED; }
            }
            public override String LastName
            {
                get{
                     return "";
                }
                set{}
            }
            public override String FirstName
            {
                get{
                     return fAdapee.FullName;
                }
                set{
                    // Writes go through MoContact's setters, so null becomes an empty string. A
                    // change event is then raised for listeners.
                    fAdapee.FullName = value;
                    OnContactChanged();
                }
            }
            public override String EmailAddress
            {
                get{
                     return fAdapee.Email;
                }
                set{
                    fAdapee.Email = value;
                    OnContactChanged();
                }
            }
            public override String MobileNumber
            {
                get{
                     return fAdapee.Phone;
                }
                set{
                    fAdapee.Phone = value;
                    OnContactChanged();
                }
            }
            public override String HomeNumber
            {
                get{
                     return "";
                }
                set{}
            }
            public override String OfficeNumber
            {
                get{
                     return "";
                }
                set{}
            }
            public override String Birthday
            {
                get{
                     return fAdapee.Birthday;
                }
            }
            public override String Gender
            {
                get{
                     // Maps the gender enum to display text from string resources. Any value not
                     // handled falls back to the UNKNOWN text.
                     switch (fAdapee.Gender)
                     {
                         case MoChat.Gender.UNKNOWN : return StringResources.INST.Get("UNKNOWN");
                         case MoChat.Gender.FEMALE  : return StringResources.INST.Get("FEMALE");
                         case MoChat.Gender.MALE    : return StringResources.INST.Get("MALE");
                         default                    : return StringResources.INST.Get("UNKNOWN");
                     }
                }
            }
            public override String HomePage
            {
                get{
                     return fAdapee.HomePage;
                }
            }


            public override Image Icon
            {
                get
                {
                    // An active chat takes priority, and the chat adapter's icon is used.
                    // Otherwise the icon follows gender, in color when online and gray-scale when
                    // offline, with the generic contact image for unknown or unhandled values.
                    if ( fAdapee.fChatCntcAdapter.IsChatting)
                    {
                        return fAdapee.fChatCntcAdapter.Icon;
                    }
                    else
                    if (fAdapee.fChatCntcAdapter.IsOnline)
                    {
                        switch (fAdapee.Gender)
                        {
                            case MoChat.Gender.UNKNOWN  : return ImageResources.INST.Get("CONTACT");
                            case MoChat.Gender.FEMALE   : return ImageResources.INST.Get("FEMALE");
                            case MoChat.Gender.MALE     : return ImageResources.INST.Get("MALE");
                            default:                      return ImageResources.INST.Get("CONTACT");
                        }
                    }
                    else
                    {
                        switch (fAdapee.Gender)
                        {
                            case MoChat.Gender.UNKNOWN  : return ImageResources.INST.GetGrayScale("CONTACT");
                            case MoChat.Gender.FEMALE   : return ImageResources.INST.GetGrayScale("FEMALE");
                            case MoChat.Gender.MALE     : return ImageResources.INST.GetGrayScale("MALE");
                        }
                        return ImageResources.INST.GetGrayScale("CONTACT");
                    }
                }
            }

            public override Image SecondaryIcon
            {
                get
                {
                    // The chat adapter's secondary icon is used unless it is exactly the shared
                    // EMPTY_IMAGE instance (a reference comparison). In that case the picture
                    // marker is shown when the contact has a picture.
                    if ((fAdapee.fChatCntcAdapter.SecondaryIcon == Brinora.Telvonex.Resources.AbstractImageResources.EMPTY_IMAGE)
                        && HasPicture)
                        return ImageResources.INST.Get("PIC");
                    else
                        return fAdapee.fChatCntcAdapter.SecondaryIcon;
                }
            }

            public override bool IsLocal
            {
                get { return false; }
            }
            public override bool IsActive
            {
                get
                {
                    // Every presence value other than OFFLINE counts as active.
                    return (fAdapee.Presence != ContactPresence.OFFLINE);
                }
            }
            public override String DefaultDisplayName
            {
                get
                {
                    // Shows the part of the account before '@', which is null when the account has
                    // no '@' (see ShortAccnt).
                    return fAdapee.ShortAccnt;
                }
            }
            public ContactItemAdapter(MoContact adapee)
            {
                fAdapee = adapee;
            }
            /// <summary>
            /// Lets the enclosing MoContact raise the change event from MergeChange.
            /// </summary>
            internal void FireContactChanged(){
                OnContactChanged();
            }

            public int CompareTo(object obj)
            {
                // Delegates to MoContact's online-first, then name, ordering. The argument must be
                // a ContactItemAdapter, or the cast throws InvalidCastException.
                return fAdapee.CompareTo(((ContactItemAdapter)obj).fAdapee);
            }

        }

        /// <summary>
        /// Used for search results. Its secondary icon ignores chat state entirely.
        /// </summary>
        public class SearchResultContactItemAdapter : ContactItemAdapter
        {
            public SearchResultContactItemAdapter(MoContact adapee) : base (adapee)
            {}
            public override Image SecondaryIcon
            {
                get
                {
                    // Shows the picture marker when the contact has a picture, and otherwise
                    // EMPTY_IMAGE.
                    if (HasPicture)
                        return ImageResources.INST.Get("PIC");
                    else
                        return Brinora.Telvonex.Resources.AbstractImageResources.EMPTY_IMAGE;
                }
            }
        }


    }
}
