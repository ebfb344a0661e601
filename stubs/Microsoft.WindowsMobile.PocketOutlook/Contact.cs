/*
 * Stand-in, for the build only: the two Pocket Outlook types that Component/Contact/LocalContact.cs names
 * (MoChat carries LocalContact in its contact list upload and download). It is compiled into the app until
 * 002's contacts are in the build; then LocalContact takes them from there and this file goes.
 * It holds the fields of a contact and nothing else: no phone store lies behind it.
 */
namespace Microsoft.WindowsMobile.PocketOutlook
{
	public class ItemId
	{
		private readonly int oid;

		public ItemId(int oid) { this.oid = oid; }

		public override bool Equals(object obj) { ItemId other = obj as ItemId; return other != null && other.oid == oid; }

		public override int GetHashCode() { return oid; }
	}

	public class Contact
	{
		public string FirstName, LastName, HomeTelephoneNumber, BusinessTelephoneNumber, MobileTelephoneNumber, Email1Address;
		public ItemId ItemId;
	}
}
