/*
 * The base of every entry of the contact lists: a local phone contact or a MoChat friend.
 * Name joins first and last name; DisplayName falls back to DefaultDisplayName when it is empty.
 */
using System;
using System.Drawing;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Contact
{
    public abstract class ContactItem : ISmartListEntry
    {
        private ContactChangedHandler fContactChanged;

        public event ContactChangedHandler ContactChanged
        {
            add { fContactChanged += value; }
            remove { fContactChanged -= value; }
        }

        protected ContactItem()
        {
        }

        protected void OnContactChanged()
        {
            if (fContactChanged != null) fContactChanged(this);
        }

        public abstract bool CanChat { get; }
        public abstract bool CanEdit { get; }
        public abstract bool NeedAppr { get; }
        public abstract bool IsLocal { get; }
        public abstract bool IsActive { get; }

        public abstract string FirstName { get; set; }
        public abstract string LastName { get; set; }
        public abstract string EmailAddress { get; set; }
        public abstract string MobileNumber { get; set; }
        public abstract string HomeNumber { get; set; }
        public abstract string OfficeNumber { get; set; }

        public virtual string Birthday { get { return ""; } }
        public virtual string Gender { get { return ""; } }
        public virtual string HomePage { get { return ""; } }

        public virtual string DefaultDisplayName
        {
            get
            {
                if (!String.IsNullOrEmpty(EmailAddress)) return EmailAddress;
                if (!String.IsNullOrEmpty(MobileNumber)) return MobileNumber;
                if (!String.IsNullOrEmpty(HomeNumber)) return HomeNumber;
                return OfficeNumber == null ? "" : OfficeNumber;
            }
        }

        public virtual Image Portrait { get { return null; } }
        public virtual bool HasPicture { get { return false; } }

        public virtual Image Icon
        {
            get
            {
                return IsActive ? ImageResources.INST.Get("CONTACT") : ImageResources.INST.GetGrayScale("CONTACT");
            }
        }

        public virtual Image SecondaryIcon { get { return Brinora.Telvonex.Resources.AbstractImageResources.EMPTY_IMAGE; } }

        public string Name
        {
            get { return ((FirstName == null ? "" : FirstName) + " " + (LastName == null ? "" : LastName)).Trim(); }
        }

        public string DisplayName
        {
            get
            {
                string name = Name;
                return name.Length > 0 ? name : DefaultDisplayName;
            }
        }

        #region ISmartListEntry Members

        public int NumOfTextLines { get { return 1; } }

        public string LineTextAt(int index) { return index == 0 ? DisplayName : ""; }

        public Color LineForeColorAt(int index) { return Color.Black; }

        public string AdditionalInfoText { get { return ""; } }

        public Color AdditionalInfoForeColor { get { return Color.Black; } }

        public bool IsCheckable { get { return true; } }

        public int CompareTo(object obj)
        {
            ContactItem c = obj as ContactItem;
            return c == null ? -1 : String.Compare(DisplayName, c.DisplayName, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
