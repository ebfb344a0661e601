using System;
using InTheHand.PimStore;
using InTheHand.WindowsCE;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// An item in the Pocket Outlook <see cref="PocketOutlook.ContactFolder"/> representing a contact.
    /// </summary>
    public sealed class Contact : PimItem, IDisposable
    {
        internal IContact contact;

        #region Constructors

        internal Contact(IContact iContact)
        {
            contact = iContact;
        }

        /// <summary>
        /// Constructor, creates a new Contact in the Contacts folder.
        /// </summary>
        public Contact()
            : this(Utilities.PoomStore.Contacts)
        {
            isAdded = false;
            addedRefCount = true;
        }

        /// <summary>
        /// Opens a Contact with the specified <see cref="PocketOutlook.ItemId"/>.
        /// </summary>
        /// <param name="itemId">The <see cref="PocketOutlook.ItemId"/> of the Contact to open.</param>
        public Contact(ItemId itemId)
        {
            addedRefCount = true;
            isAdded = true;

            contact = Utilities.PoomStore.GetItemFromOid(itemId.poomId) as IContact;
            if (contact == null)
            {
                throw new ArgumentException("Item referred to by ItemId is not a Contact");
            }
        }

        internal Contact(Folder folder)
            : base(folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder", "This parameter should not be null");
            }
            else if (folder.folderType != FolderType.Contact)
            {
                throw new ArgumentException("Cannot create a contact in a non-contact folder", "folder");
            }
            contact = (IContact)Utilities.PoomStore.CreateItem(ItemType.Contact);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (contact != null)
            {
                Marshal2.ReleaseComObject(contact);
                contact = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets or sets the contact's birthday.
        /// </summary>
        public DateTime Birthday
        {
            get { return contact.GetDate(IContactIndex.get_Birthday); }
            set { contact.PutDate(IContactIndex.get_Birthday, value); }
        }

        /// <summary>
        /// Gets or sets the contact's anniversary.
        /// </summary>
        public DateTime Anniversary
        {
            get { return contact.GetDate(IContactIndex.get_Anniversary); }
            set { contact.PutDate(IContactIndex.get_Anniversary, value); }
        }

        /// <summary>
        /// Gets or sets the contact's business fax number.
        /// </summary>
        public string BusinessFaxNumber
        {
            get { return contact.GetString(IContactIndex.get_BusinessFaxNumber); }
            set { contact.PutString(IContactIndex.get_BusinessFaxNumber, value); }
        }

        /// <summary>
        /// Gets or sets the contact's company name.
        /// </summary>
        public string CompanyName
        {
            get { return contact.GetString(IContactIndex.get_CompanyName); }
            set { contact.PutString(IContactIndex.get_CompanyName, value); }
        }

        /// <summary>
        /// Gets or sets the contact's department.
        /// </summary>
        public string Department
        {
            get { return contact.GetString(IContactIndex.get_Department); }
            set { contact.PutString(IContactIndex.get_Department, value); }
        }

        /// <summary>
        /// Gets or sets the contact's email 1 address.
        /// </summary>
        public string Email1Address
        {
            get { return contact.GetString(IContactIndex.get_Email1Address); }
            set { contact.PutString(IContactIndex.get_Email1Address, value); }
        }

        /// <summary>
        /// Gets or sets the contact's mobile telephone number.
        /// </summary>
        public string MobileTelephoneNumber
        {
            get { return contact.GetString(IContactIndex.get_MobileTelephoneNumber); }
            set { contact.PutString(IContactIndex.get_MobileTelephoneNumber, value); }
        }

        /// <summary>
        /// Gets or sets the contact's office location.
        /// </summary>
        public string OfficeLocation
        {
            get { return contact.GetString(IContactIndex.get_OfficeLocation); }
            set { contact.PutString(IContactIndex.get_OfficeLocation, value); }
        }

        /// <summary>
        /// Gets or sets the contact's pager number.
        /// </summary>
        public string PagerNumber
        {
            get { return contact.GetString(IContactIndex.get_PagerNumber); }
            set { contact.PutString(IContactIndex.get_PagerNumber, value); }
        }

        /// <summary>
        /// Gets or sets the contact's business telephone number.
        /// </summary>
        public string BusinessTelephoneNumber
        {
            get { return contact.GetString(IContactIndex.get_BusinessTelephoneNumber); }
            set { contact.PutString(IContactIndex.get_BusinessTelephoneNumber, value); }
        }

        /// <summary>
        /// Gets or sets the contact's job title.
        /// </summary>
        public string JobTitle
        {
            get { return contact.GetString(IContactIndex.get_JobTitle); }
            set { contact.PutString(IContactIndex.get_JobTitle, value); }
        }

        /// <summary>
        /// Gets or sets the contact's home telephone number.
        /// </summary>
        public string HomeTelephoneNumber
        {
            get { return contact.GetString(IContactIndex.get_HomeTelephoneNumber); }
            set { contact.PutString(IContactIndex.get_HomeTelephoneNumber, value); }
        }

        /// <summary>
        /// Gets or sets the contact's email 2 address.
        /// </summary>
        public string Email2Address
        {
            get { return contact.GetString(IContactIndex.get_Email2Address); }
            set { contact.PutString(IContactIndex.get_Email2Address, value); }
        }

        /// <summary>
        /// Gets or sets the contact's spouse.
        /// </summary>
        public string Spouse
        {
            get { return contact.GetString(IContactIndex.get_Spouse); }
            set { contact.PutString(IContactIndex.get_Spouse, value); }
        }

        /// <summary>
        /// Gets or sets the contact's email 3 address.
        /// </summary>
        public string Email3Address
        {
            get { return contact.GetString(IContactIndex.get_Email3Address); }
            set { contact.PutString(IContactIndex.get_Email3Address, value); }
        }

        /// <summary>
        /// Gets or sets the contact's home 2 telephone number.
        /// </summary>
        public string Home2TelephoneNumber
        {
            get { return contact.GetString(IContactIndex.get_Home2TelephoneNumber); }
            set { contact.PutString(IContactIndex.get_Home2TelephoneNumber, value); }
        }

        /// <summary>
        /// Gets or sets the contact's home fax number.
        /// </summary>
        public string HomeFaxNumber
        {
            get { return contact.GetString(IContactIndex.get_HomeFaxNumber); }
            set { contact.PutString(IContactIndex.get_HomeFaxNumber, value); }
        }

        /// <summary>
        /// Gets or sets the contact's car telephone number.
        /// </summary>
        public string CarTelephoneNumber
        {
            get { return contact.GetString(IContactIndex.get_CarTelephoneNumber); }
            set { contact.PutString(IContactIndex.get_CarTelephoneNumber, value); }
        }

        /// <summary>
        /// Gets or sets the contact's assistant name.
        /// </summary>
        public string AssistantName
        {
            get { return contact.GetString(IContactIndex.get_AssistantName); }
            set { contact.PutString(IContactIndex.get_AssistantName, value); }
        }

        /// <summary>
        /// Gets or sets the contact's assistant telephone number.
        /// </summary>
        public string AssistantTelephoneNumber
        {
            get { return contact.GetString(IContactIndex.get_AssistantTelephoneNumber); }
            set { contact.PutString(IContactIndex.get_AssistantTelephoneNumber, value); }
        }

        /// <summary>
        /// Gets or sets the contact's children.
        /// </summary>
        public string Children
        {
            get { return contact.GetString(IContactIndex.get_Children); }
            set { contact.PutString(IContactIndex.get_Children, value); }
        }

        /// <summary>
        /// Gets or sets the contact's categories.
        /// </summary>
        public string Categories
        {
            get { return contact.GetString(IContactIndex.get_Categories); }
            set { contact.PutString(IContactIndex.get_Categories, value); }
        }

        /// <summary>
        /// Gets or sets the contact's web page.
        /// </summary>
        public string WebPage
        {
            get { return contact.GetString(IContactIndex.get_WebPage); }
            set { contact.PutString(IContactIndex.get_WebPage, value); }
        }

        /// <summary>
        /// Gets or sets the contact's business 2 telephone number.
        /// </summary>
        public string Business2TelephoneNumber
        {
            get { return contact.GetString(IContactIndex.get_Business2TelephoneNumber); }
            set { contact.PutString(IContactIndex.get_Business2TelephoneNumber, value); }
        }

        /// <summary>
        /// Gets or sets the contact's title.
        /// </summary>
        public string Title
        {
            get { return contact.GetString(IContactIndex.get_Title); }
            set { contact.PutString(IContactIndex.get_Title, value); }
        }

        /// <summary>
        /// Gets or sets the contact's first name.
        /// </summary>
        public string FirstName
        {
            get { return contact.GetString(IContactIndex.get_FirstName); }
            set { contact.PutString(IContactIndex.get_FirstName, value); }
        }

        /// <summary>
        /// Gets or sets the contact's middle name.
        /// </summary>
        public string MiddleName
        {
            get { return contact.GetString(IContactIndex.get_MiddleName); }
            set { contact.PutString(IContactIndex.get_MiddleName, value); }
        }

        /// <summary>
        /// Gets or sets the contact's last name.
        /// </summary>
        public string LastName
        {
            get { return contact.GetString(IContactIndex.get_LastName); }
            set { contact.PutString(IContactIndex.get_LastName, value); }
        }

        /// <summary>
        /// Gets or sets the contact's suffix.
        /// </summary>
        public string Suffix
        {
            get { return contact.GetString(IContactIndex.get_Suffix); }
            set { contact.PutString(IContactIndex.get_Suffix, value); }
        }

        /// <summary>
        /// Gets or sets the contact's home address street.
        /// </summary>
        public string HomeAddressStreet
        {
            get { return contact.GetString(IContactIndex.get_HomeAddressStreet); }
            set { contact.PutString(IContactIndex.get_HomeAddressStreet, value); }
        }

        /// <summary>
        /// Gets or sets the contact's home address city.
        /// </summary>
        public string HomeAddressCity
        {
            get { return contact.GetString(IContactIndex.get_HomeAddressCity); }
            set { contact.PutString(IContactIndex.get_HomeAddressCity, value); }
        }

        /// <summary>
        /// Gets or sets the contact's home address state.
        /// </summary>
        public string HomeAddressState
        {
            get { return contact.GetString(IContactIndex.get_HomeAddressState); }
            set { contact.PutString(IContactIndex.get_HomeAddressState, value); }
        }

        /// <summary>
        /// Gets or sets the contact's home address postal code.
        /// </summary>
        public string HomeAddressPostalCode
        {
            get { return contact.GetString(IContactIndex.get_HomeAddressPostalCode); }
            set { contact.PutString(IContactIndex.get_HomeAddressPostalCode, value); }
        }

        /// <summary>
        /// Gets or sets the contact's home address country.
        /// </summary>
        public string HomeAddressCountry
        {
            get { return contact.GetString(IContactIndex.get_HomeAddressCountry); }
            set { contact.PutString(IContactIndex.get_HomeAddressCountry, value); }
        }

        /// <summary>
        /// Gets or sets the contact's other address street.
        /// </summary>
        public string OtherAddressStreet
        {
            get { return contact.GetString(IContactIndex.get_OtherAddressStreet); }
            set { contact.PutString(IContactIndex.get_OtherAddressStreet, value); }
        }

        /// <summary>
        /// Gets or sets the contact's other address city.
        /// </summary>
        public string OtherAddressCity
        {
            get { return contact.GetString(IContactIndex.get_OtherAddressCity); }
            set { contact.PutString(IContactIndex.get_OtherAddressCity, value); }
        }

        /// <summary>
        /// Gets or sets the contact's other address state.
        /// </summary>
        public string OtherAddressState
        {
            get { return contact.GetString(IContactIndex.get_OtherAddressState); }
            set { contact.PutString(IContactIndex.get_OtherAddressState, value); }
        }

        /// <summary>
        /// Gets or sets the contact's other address postal code.
        /// </summary>
        public string OtherAddressPostalCode
        {
            get { return contact.GetString(IContactIndex.get_OtherAddressPostalCode); }
            set { contact.PutString(IContactIndex.get_OtherAddressPostalCode, value); }
        }

        /// <summary>
        /// Gets or sets the contact's other address country.
        /// </summary>
        public string OtherAddressCountry
        {
            get { return contact.GetString(IContactIndex.get_OtherAddressCountry); }
            set { contact.PutString(IContactIndex.get_OtherAddressCountry, value); }
        }

        /// <summary>
        /// Gets or sets the contact's business address street.
        /// </summary>
        public string BusinessAddressStreet
        {
            get { return contact.GetString(IContactIndex.get_BusinessAddressStreet); }
            set { contact.PutString(IContactIndex.get_BusinessAddressStreet, value); }
        }

        /// <summary>
        /// Gets or sets the contact's business address city.
        /// </summary>
        public string BusinessAddressCity
        {
            get { return contact.GetString(IContactIndex.get_BusinessAddressCity); }
            set { contact.PutString(IContactIndex.get_BusinessAddressCity, value); }
        }

        /// <summary>
        /// Gets or sets the contact's business address state.
        /// </summary>
        public string BusinessAddressState
        {
            get { return contact.GetString(IContactIndex.get_BusinessAddressState); }
            set { contact.PutString(IContactIndex.get_BusinessAddressState, value); }
        }

        /// <summary>
        /// Gets or sets the contact's business address postal code.
        /// </summary>
        public string BusinessAddressPostalCode
        {
            get { return contact.GetString(IContactIndex.get_BusinessAddressPostalCode); }
            set { contact.PutString(IContactIndex.get_BusinessAddressPostalCode, value); }
        }

        /// <summary>
        /// Gets or sets the contact's business address country.
        /// </summary>
        public string BusinessAddressCountry
        {
            get { return contact.GetString(IContactIndex.get_BusinessAddressCountry); }
            set { contact.PutString(IContactIndex.get_BusinessAddressCountry, value); }
        }

        /// <summary>
        /// Gets or sets the contact's radio telephone number.
        /// </summary>
        public string RadioTelephoneNumber
        {
            get { return contact.GetString(IContactIndex.get_RadioTelephoneNumber); }
            set { contact.PutString(IContactIndex.get_RadioTelephoneNumber, value); }
        }

        /// <summary>
        /// Gets or sets the contact's file as.
        /// </summary>
        public string FileAs
        {
            get { return contact.GetString(IContactIndex.get_FileAs); }
            set { contact.PutString(IContactIndex.get_FileAs, value); }
        }

        /// <summary>
        /// Gets or sets the contact's body.
        /// </summary>
        public string Body
        {
            get { return contact.GetString(IContactIndex.get_Body); }
            set { contact.PutString(IContactIndex.get_Body, value); }
        }

        /// <summary>
        /// Gets or sets the contact's yomi company name.
        /// </summary>
        public string YomiCompanyName
        {
            get { return contact.GetString(IContactIndex.get_YomiCompanyName); }
            set { contact.PutString(IContactIndex.get_YomiCompanyName, value); }
        }

        /// <summary>
        /// Gets or sets the contact's yomi first name.
        /// </summary>
        public string YomiFirstName
        {
            get { return contact.GetString(IContactIndex.get_YomiFirstName); }
            set { contact.PutString(IContactIndex.get_YomiFirstName, value); }
        }

        /// <summary>
        /// Gets or sets the contact's yomi last name.
        /// </summary>
        public string YomiLastName
        {
            get { return contact.GetString(IContactIndex.get_YomiLastName); }
            set { contact.PutString(IContactIndex.get_YomiLastName, value); }
        }

        /// <summary>
        /// The notes of the contact as a handwritten ink memo.
        /// </summary>
        public byte[] BodyInk
        {
            get
            {
                CEBlob b;
                contact.get_BodyInk(out b);
                byte[] a = b.ToByteArray();
                b.Free();
                return a;
            }
            set
            {
                CEBlob p = CEBlob.FromByteArray(value);
                try
                {
                    contact.put_BodyInk(ref p);
                }
                finally
                {
                    p.Free();
                }
            }
        }

        internal override int GetOid()
        {
            int oid;
            contact.get_Oid(out oid);
            return oid;
        }

        /// <summary>
        /// Saves any changes to the Contact to the Outlook store.
        /// </summary>
        public override void Update()
        {
            if (isAdded)
            {
                contact.Save();
            }
            base.Update();
        }

        /// <summary>
        /// Deletes the Contact.
        /// </summary>
        public override void Delete()
        {
            contact.Delete();
            this.Dispose();
        }

        /// <summary>
        /// Creates a copy of the contact and saves it to the Contacts folder.
        /// </summary>
        public Contact Copy()
        {
            IContact c;
            contact.Copy(out c);
            return c == null ? null : new Contact(c);
        }

        internal override void Display()
        {
            if (Utilities.IsMagneto)
            {
                GetItem(contact).Display(IntPtr.Zero);
            }
            else
            {
                contact.Display();
            }
        }

        /// <summary>
        /// Returns the Contact's <see cref="FileAs"/>.
        /// </summary>
        public override string ToString()
        {
            return this.FileAs;
        }
    }
}
