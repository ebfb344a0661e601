using System;
using System.Drawing;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
namespace Brinora.Telvonex.Component.Contact
{
	/// <summary>
	/// Base for every detail row. Subclasses must supply Type, Icon and LineTextAt, and may
	/// override the virtual secondary icon, line count and additional text.
	/// </summary>
	public abstract class ContactDetailEntry : ISmartListEntry, IComparable
	{
		/// <summary>
		/// The contact whose fields the subclasses read. It is set once by the constructor and
		/// never replaced.
		/// </summary>
		protected readonly ContactItem	contact;
		
		internal ContactDetailEntry(ContactItem contact)
		{
			this.contact	= contact;
		}
		
		public abstract ContactEntryType	Type { get; }
		
		public virtual Image				SecondaryIcon { get { return AbstractImageResources.EMPTY_IMAGE; } }
		
		
		public abstract Image				Icon { get; }
		
		public virtual int					NumOfTextLines { get { return 2; } }
		
		public abstract string				LineTextAt(int index);
		
		public Color 						LineForeColorAt(int index) 
		{
			return Color.Black; 
		}
		
		public virtual string 				AdditionalInfoText { get { return ""; } }
		
		public Color 						AdditionalInfoForeColor { get { return Color.Black; } }
		
		/// <summary>
		/// Not virtual, so no detail row can become checkable.
		/// </summary>
		public bool 						IsCheckable { get { return false; } }
		
		/// <summary>
		/// Returns 0 only when Equals holds and -1 otherwise. Unless a subclass overrides Equals,
		/// that is reference equality inherited from object, so this tells same from different but
		/// gives no real ordering.
		/// </summary>
		public int 							CompareTo(object obj)
		{
			return this.Equals(obj) ? 0 : -1;
		}
	}
	
	/// <summary>
	/// Picture-only row: NumOfTextLines is 0, and LineTextAt always returns an empty string.
	/// </summary>
	public class PortraitEntry : ContactDetailEntry
	{
		private readonly ContactItem	fContact;
		
		public PortraitEntry(ContactItem contact) 
			: base(contact)
		{
			fContact = contact;
		}
		
		public override ContactEntryType 	Type { get { return ContactEntryType.PORTRAIT; } }
		
		public override string 				AdditionalInfoText { get { return ""; } }
		
		public override int 				NumOfTextLines { get { return 0; } }
		
		public override Image 				Icon
		{ 
			get 
			{
				// Falls back to the GET_PICTURE image when the portrait is empty or blank
				// according to the image-resource checks, so the row always has an image.
				if (AbstractImageResources.IsEmpty(fContact.Portrait) || AbstractImageResources.IsBlank(fContact.Portrait))
					return ImageResources.INST.Get("GET_PICTURE");
				else
					return fContact.Portrait;
			}
		}
		
		public override Image				SecondaryIcon { get { return AbstractImageResources.EMPTY_IMAGE; } }
		
		public override string 				LineTextAt(int index)
		{
			return "";
		}
	}
	
	/// <summary>
	/// Fixed two-line prompt with a CONTACT icon and an UNAPPR secondary icon. It reads nothing
	/// from the contact.
	/// </summary>
	public class ApproveAsFriendEntry : ContactDetailEntry
	{
		public ApproveAsFriendEntry(ContactItem contact) 
			: base(contact)
		{
		}
		
		public override ContactEntryType 	Type { get { return ContactEntryType.APPROVE_AS_FRIEND; } }
		
		public override Image				Icon { get { return ImageResources.INST.Get("CONTACT"); } }
		public override Image				SecondaryIcon { get { return ImageResources.INST.Get("UNAPPR"); } }
		
		public override string 				LineTextAt(int index)
		{
			if (index == 0)
				return StringResources.INST.Get("NEW_FRIEND");
			else if (index == 1)
				return StringResources.INST.Get("ADD_AS_FRIEND");
			else
				return "";
		}
	}
	
	public class NameEntry : ContactDetailEntry
	{
		public NameEntry(ContactItem contact) 
			: base(contact)
		{
		}
		
		public override ContactEntryType 	Type { get { return ContactEntryType.NAME; } }
		
		public override Image				Icon { get { return ImageResources.INST.Get("CONTACT"); } }
		
		public override string 				LineTextAt(int index)
		{
			if (index == 0)
				return StringResources.INST.Get("NAME");
			else if (index == 1)
			{
                return contact.Name;
				}
			else
				return "";
		}
	}
	
	public class EmailEntry : ContactDetailEntry
	{
		private bool fCanWriteMail;
		
		public EmailEntry(ContactItem contact, bool canWriteMail) 
			: base(contact)
		{
		fCanWriteMail = canWriteMail;
		}
		
		public override ContactEntryType 	Type { get { return ContactEntryType.EMAIL; } }
		
		public override Image				Icon { get { return ImageResources.INST.Get("EMAIL"); } }
		
		public override string 				LineTextAt(int index)
		{
			if (index == 0)
			{
				if (fCanWriteMail)
				return StringResources.INST.Get("WRITE_EMAIL");
				else 
					return StringResources.INST.Get("EMAIL");
		}
			else if (index == 1)
				return contact.EmailAddress;
			else
				return "";
		}
	}
	
	public class MobileEntry : ContactDetailEntry
	{
		public MobileEntry(ContactItem contact) 
			: base(contact)
		{
		}
		
		public override ContactEntryType 	Type { get { return ContactEntryType.MOBILE; } }
		
		public override Image				Icon { get { return ImageResources.INST.Get("MOBILE"); } }
		
		public override string 				LineTextAt(int index)
		{
			if (index == 0)
				return StringResources.INST.Get("CALL_MOBILE");
			else if (index == 1)
				return contact.MobileNumber;
			else
				return "";
		}
	}
	
	public class OfficeEntry : ContactDetailEntry
	{
		public OfficeEntry(ContactItem contact) 
			: base(contact)
		{
		}
		
		public override ContactEntryType 	Type { get { return ContactEntryType.OFFICE; } }
		
		public override Image				Icon { get { return ImageResources.INST.Get("OFFICE"); } }
		
		public override string 				LineTextAt(int index)
		{
			if (index == 0)
				return StringResources.INST.Get("CALL_OFFICE");
			else if (index == 1)
				return contact.OfficeNumber;
			else
				return "";
		}
	}
	
	public class HomeEntry : ContactDetailEntry
	{
		public HomeEntry(ContactItem contact) 
			: base(contact)
		{
		}
		
		public override ContactEntryType 	Type { get { return ContactEntryType.HOME; } }
		
		public override Image				Icon { get { return ImageResources.INST.Get("HOME"); } }
		
		public override string 				LineTextAt(int index)
		{
			if (index == 0)
				return StringResources.INST.Get("CALL_HOME");
			else if (index == 1)
				return contact.HomeNumber;
			else
				return "";
		}
	}
	
	/// <summary>
	/// Reads nothing from the contact; both lines are fixed localized strings.
	/// </summary>
	public class MoChatEntry : ContactDetailEntry
	{
		public MoChatEntry(ContactItem contact) 
			: base(contact)
		{
		}
		
		public override ContactEntryType 	Type { get { return ContactEntryType.CHAT; } }
		
		public override Image				Icon { get { return ImageResources.INST.Get("MOCHAT"); } }
		
		public override string 				LineTextAt(int index)
		{
			if (index == 0)
				return StringResources.INST.Get("CHAT");
			else if (index == 1)
				return StringResources.INST.Get("MOCHAT_EX");
			else
				return "";
		}
	}
	
	public class HomePageEntry : ContactDetailEntry
	{
		public HomePageEntry(ContactItem contact) 
			: base(contact)
		{
		}
		
		public override ContactEntryType 	Type { get { return ContactEntryType.HOMEPAGE; } }
		
		/// <summary>
		/// Uses the same HOME image as HomeEntry, so only the entry type and the texts tell the two
		/// rows apart.
		/// </summary>
		public override Image				Icon { get { return ImageResources.INST.Get("HOME"); } }
		
		public override string 				LineTextAt(int index)
		{
			if (index == 0)
				return StringResources.INST.Get("HOME_PAGE");
			else if (index == 1)
				return contact.HomePage;
			else
				return "";
		}
	}
	
	public class GenderEntry : ContactDetailEntry
	{
		public GenderEntry(ContactItem contact) 
			: base(contact)
		{
		}
		
		public override ContactEntryType 	Type { get { return ContactEntryType.GENDER; } }
		
		public override Image				Icon 
		{ 
			get
			{
				// Compares the stored gender text with the localized FEMALE string. Any other
				// value, including an empty one or one stored in another language, shows the MALE
				// icon.
				if (contact.Gender.Equals(StringResources.INST.Get("FEMALE")))
					return ImageResources.INST.Get("FEMALE");
				else
					return ImageResources.INST.Get("MALE");
			} 
		}
		
		public override string 				LineTextAt(int index)
		{
			if (index == 0)
				return StringResources.INST.Get("GENDER");
			else if (index == 1)
				return contact.Gender;
			else
				return "";
		}
	}
	
	public class BirthdayEntry : ContactDetailEntry
	{
		public BirthdayEntry(ContactItem contact) 
			: base(contact)
		{
		}
		
		public override ContactEntryType 	Type { get { return ContactEntryType.BIRTHDAY; } }
		
		public override Image				Icon { get { return ImageResources.INST.Get("BIRTHDAY"); } }
		
		public override string 				LineTextAt(int index)
		{
			if (index == 0)
				return StringResources.INST.Get("BIRTHDAY");
			else if (index == 1)
				return contact.Birthday;
			else
				return "";
		}
	}
}
