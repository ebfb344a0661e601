/*
 * Builds the detail rows shown for one contact. GetEntries adds a row only for the fields the
 * contact actually has, so missing data produces no row. The if blocks run in a fixed order from
 * portrait to home page, and the rows come out in that order. Any argument that is not a
 * ContactItem gives an empty array.
 */
using System.Collections; 
using Brinora.Telvonex.Smartui; 
using Brinora.Telvonex.Resources;  

namespace Brinora.Telvonex.Component.Contact 
{   
    public class ContactDetailViewContentProvider : ISmartListContentProvider 
    {          
        private Component fComponent;
        
        public ContactDetailViewContentProvider(Component component) 
        {
            this.fComponent = component;
        }

        /// <summary>
        /// A null argument, or any object that is not a ContactItem, falls through to the else
        /// branch and returns an empty array.
        /// </summary>
        public ISmartListEntry[] GetEntries(object obj) 
        { 
            ArrayList list = new ArrayList(); 
            ContactItem item = obj as ContactItem;
            if (item != null) 
            {

                IContactReqProcessor processor = fComponent.GetProcessor(item);
                //general
                if (item.HasPicture) 
                {
                    list.Add(new PortraitEntry(item));
                }

                if (item.NeedAppr) 
                {
                    list.Add(new ApproveAsFriendEntry(item));
                }

                // Each text field gets a row only when IsEmptyString reports it as non-empty. A
                // contact with just a name and a mobile number yields two rows: NameEntry, then
                // MobileEntry.
                if (!AbstractStringResources.IsEmptyString(item.Name)) 
                {
                    list.Add(new NameEntry(item));
                }

                if (item.CanChat) 
                {
                    list.Add(new MoChatEntry(item));
                }                      

                if (!AbstractStringResources.IsEmptyString(item.EmailAddress)) 
                {
                    // The row also gets the component's CanWriteEmail flag, so whether email can
                    // be written is decided per component, not per contact.
                    list.Add(new EmailEntry(item, fComponent.CanWriteEmail));
                }

                if (!AbstractStringResources.IsEmptyString(item.MobileNumber))
                {
                    list.Add(new MobileEntry(item));
                }

                if (!AbstractStringResources.IsEmptyString(item.OfficeNumber))
                {
                    list.Add(new OfficeEntry(item));
                }

                if (!AbstractStringResources.IsEmptyString(item.HomeNumber))
                {
                    list.Add(new HomeEntry(item));
                }

                if (!AbstractStringResources.IsEmptyString(item.Gender))
                {
                    list.Add(new GenderEntry(item));
                }

                if (!AbstractStringResources.IsEmptyString(item.Birthday))
                {
                    list.Add(new BirthdayEntry(item));
                }

                if (!AbstractStringResources.IsEmptyString(item.HomePage))
                {
                    list.Add(new HomePageEntry(item));
                }
            } 
            else 
            {
                return new ISmartListEntry[0]; //empty array
            }
            // ArrayList.ToArray(Type) copies the entries into a typed ISmartListEntry array. An
            // element that cannot be stored in that array type would throw InvalidCastException.
            ISmartListEntry[] result = (ISmartListEntry[])list.ToArray(typeof(ISmartListEntry));
            return result;
        } 
    }
}
