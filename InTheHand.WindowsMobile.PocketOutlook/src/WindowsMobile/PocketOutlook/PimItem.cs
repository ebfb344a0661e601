using System;
using System.Runtime.InteropServices;
using InTheHand.PimStore;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// The base class for Pocket Outlook items. <b>PimItem</b> should not be instantiated directly; rather, it should be inherited from by each of the Pocket Outlook item types.
    /// </summary>
    public class PimItem : MarshalByRefObject
    {
        internal PimItemCollection parent;
        private IItem item;
        internal bool addedRefCount = false; 

        internal bool isNew = false;
        internal bool isAdded = false;
        internal PimItem(Folder folder)
        {
            isAdded = true;
            parent = folder.itemCollection;
            isNew = true;
        }
        internal PimItem()
        {
            isAdded = true;
        }
        /// <summary>
        /// Create a PimItem from an item identifier. This constructor cannot be directly instantiated, as it is a base class of Appointment, Contact, and Task.
        /// </summary>
        public static PimItem FromItemId(ItemId itemId)
        {
            if (itemId.poomId == 0) { throw new ArgumentException("Invalid ItemId"); }
            object newItem = Utilities.PoomStore.GetItemFromOid(itemId.poomId);
            if (newItem == null)
            {
                throw new ArgumentException("No item found with a matching ItemId");
            }
            else if (newItem is IAppointment)
            {
                return new Appointment((IAppointment)newItem);
            }
            else if (newItem is IContact)
            {
                return new Contact((IContact)newItem);
            }
            else if (newItem is ITask)
            {
                return new Task((ITask)newItem);
            }
            else
            {
                throw new ArgumentException("No item found with a matching ItemId");
            }
        }
        /// <summary>
        /// Releases resources associated with the current instance of a pim item. This method is called by the public Dispose method or by the Finalize method.
        /// </summary>
        /// <param name="disposing">True: release all resources. False: Only release unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (item != null)
            {
                Marshal2.ReleaseComObject(item);
                item = null;
            }
        }

        /// <summary>
        /// Releases resources associated with the current instance of a Pim item.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~PimItem()
        {
            Dispose(false);
        }

        /// <summary>
        /// Clears the recurrence pattern on an item.
        /// </summary>
        internal virtual void ClearRecurrencePattern()
        {
        }
        /// <summary>
        /// Commit any changes to a PimItem; for items that are added to a collection, it is not necessary to call update after adding them to a PimItemCollection.
        /// </summary>
        public virtual void Update()
        {
            if (!isAdded)
            {
                throw new PocketOutlookException("Cannot Update a PimItem that has not been Added to a Collection");
            }
        }
        /// <summary>
        /// Delete an item; this has the same effect as removing the item from the PimItemCollection.
        /// </summary>
        public virtual void Delete()
        {
        }
        /// <summary>
        /// Displays the item as a modal dialogue.
        /// </summary>
        public void ShowDialog()
        {
            Display();
        }

        internal virtual void Display()
        {
        }
        /// <summary>
        /// Beam the item to another device.
        /// </summary>
        public void Beam()
        {
            Utilities.PoomStore.Beam.AddItem(this);
            Utilities.PoomStore.Beam.Send();
        }
        /// <summary>
        /// Unique object identifier.
        /// </summary>
        internal virtual int GetOid()
        {
            return 0;
        }
        /// <summary>
        /// Unique object identifier.
        /// </summary>
        public ItemId ItemId
        {
            get { return new ItemId(GetOid()); }
        }

        internal IItem GetItem(object o)
        {
            if (item == null)
            {
                IntPtr ptrItem;
                Guid iidIItem = Utilities.iidIItem;
                Marshal2.QueryInterface(Marshal2.GetIUnknownForObject(o), ref iidIItem, out ptrItem);
                if (ptrItem != IntPtr.Zero)
                {
                    item = (IItem)Marshal2.GetTypedObjectForIUnknown(ptrItem, typeof(IItem));
                }
            }
            return item;
        }
    }
}
