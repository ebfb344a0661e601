using InTheHand.PimStore;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Represents a Contacts folder on the Pocket PC.
    /// </summary>
    public class ContactFolder : Folder
    {
        internal ContactFolder(IPOutlookApp application)
            : base(application, FolderType.Contact)
        {
        }
        /// <summary>
        /// Gets a collection of items in the folder. Items will be of type <see cref="PocketOutlook.Contact"/>.
        /// </summary>
        public ContactCollection Items
        {
            get
            {
                if ((itemCollection == null) || (itemCollection.collection == null))
                {
                    if (folder == null)
                    {
                        application.GetDefaultFolder(FolderType.Contact, out folder);
                    }
                    itemCollection = new ContactCollection(application, this);
                }
                return (ContactCollection)itemCollection;
            }
        }
    }
}
