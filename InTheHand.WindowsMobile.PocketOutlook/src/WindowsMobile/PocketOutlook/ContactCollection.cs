using System;
using InTheHand.PimStore;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Provides a collection of items residing in a <see cref="PocketOutlook.ContactFolder"/>.
    /// </summary>
    public class ContactCollection : PimItemCollection
    {
        internal ContactCollection(IPOutlookApp application, Folder folder)
            : base(application, folder)
        {
        }

        internal ContactCollection(IPOutlookApp application, Folder folder, IPOutlookItemCollection collection)
            : base(application, folder, collection)
        {
        }

        /// <summary>
        /// Gets a Contact from the collection at the specified index.
        /// </summary>
        /// <param name="index">The index in the collection.</param>
        /// <returns>A Contact.</returns>
        public new Contact this[int index]
        {
            get
            {
                return (Contact)base[index];
            }
        }

        /// <summary>
        /// Adds a Contact to the collection. This may throw an exception if the contact is not added to the same folder as the collection.
        /// </summary>
        /// <param name="value">The contact to add.</param>
        /// <returns>The index the new Contact was inserted at.</returns>
        public override int Add(PimItem value)
        {
            return Add(value, FolderType.Contact);
        }

        /// <summary>
        /// Adds a new, unbound Contact instance to the end of the collection.
        /// </summary>
        /// <returns>The new unbound instance of the Contact.</returns>
        public new Contact AddNew()
        {
            if (AllowNew)
            {
                Contact p = new Contact(folder);
                Add(p);
                return p;
            }
            return (Contact)base.AddNew();
        }

        /// <summary>
        /// Removes a contact from the collection.
        /// </summary>
        /// <param name="item">The contact to remove from the collection.</param>
        public void Remove(Contact item)
        {
            base.Remove(item);
        }

        /// <summary>
        /// Returns a subset of this collection based on the restriction string parameter.
        /// </summary>
        /// <param name="restriction">The restriction string.</param>
        /// <returns>A contact collection interface to the restricted collection.</returns>
        public new ContactCollection Restrict(string restriction)
        {
            IPOutlookItemCollection c;
            collection.Restrict(restriction, out c);
            if (c == null)
            {
                return null;
            }
            return new ContactCollection(application, folder, c);
        }

    }

}
