using System;
using System.Collections;
using System.Collections.Generic;
using InTheHand.PimStore;
using InTheHand.Runtime.InteropServices;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{   /// <summary>
    /// Represents a collection of <see cref="PimItem"/>s
    /// </summary>
    public class PimItemCollection : IEnumerable, IDisposable, IBindingList
    {
        internal IPOutlookApp application;
        internal IPOutlookItemCollection collection;
        internal Folder folder;
        private PropertyDescriptor sortProp;
        private bool allowNew = true;

        private ListChangedEventHandler listChanged;


        private bool disposed = false;
        private ListSortDirection sortDirection = ListSortDirection.Ascending;
        private bool isSorted = false;

        internal PimItemCollection(IPOutlookApp application, Folder folder)
        {
            this.application = application;
            this.folder = folder;
            folder.folder.get_Items(out collection);
        }

        internal PimItemCollection(IPOutlookApp application, Folder folder, IPOutlookItemCollection collection)
        {
            this.application = application;
            this.folder = folder;
            this.collection = collection;
        }

        /// <summary>
        /// Disposes the <see cref="PimItemCollection"/>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalises the <see cref="PimItemCollection"/>
        /// </summary>
        ~PimItemCollection()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the <see cref="PimItemCollection"/> when the managed code implementing the POOM classes has been 
        /// been explicitly called to <see cref="Dispose()"/> or by the CLR Finalizer Thread.
        /// </summary>
        protected internal virtual void Dispose(bool disposing)
        {
            if (disposed == true)
                return;

            disposed = true;
            if (collection != null)
            {
                Marshal2.ReleaseComObject(collection);
                collection = null;
            }
        }
        #region IList Members


        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        /// <value>The number of items contained in the collection.</value>
        /// <returns>If <see cref="PimItemCollection"/> is for an infrared folder then
        /// -1 will be returned, otherwise the number of items in the collection.</returns>
        /// <seealso cref="PimItem"/>
        public int Count
        {   // this one is from IPOutlookItemCollection
            get { int i; collection.get_Count(out i); if (i == int.MaxValue) { return -1; } else { return i; } }
        }

        /// <summary>
        /// Adds an item to this collection.
        /// </summary>
        /// <returns>The index of value in the collection.</returns>
        /// <exception cref="NotSupportedException"><see cref="AllowNew"/> is <b>false</b>.</exception>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        /// <seealso cref="PimItem"/>
        /// <seealso cref="AllowNew"/>
        public virtual int Add(PimItem value)
        {
            if (!AllowNew)
                throw new NotSupportedException("Can't add items to this collection. AllowNew is False");
            return IndexOf(value);
        }

        /// <summary>
        /// Adds an item to this collection.
        /// </summary>
        /// <returns>The index of value in the collection.</returns>
        /// <exception cref="NotSupportedException"><see cref="AllowNew"/> is <b>false</b>.</exception>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        /// <seealso cref="PimItem"/>
        /// <seealso cref="AllowNew"/>
        public int Add(object value)
        {
            return Add((PimItem)value);
        }

        internal int Add(PimItem value, FolderType desiredType)
        {
            // Validate input
            if (value == null)
                throw new ArgumentNullException("Cannot add null items to the collection.");
            if (!AllowNew)
                throw new NotSupportedException("Permission to add PimItem to the PimItemCollection denied.");

            // Check for correct item type for the collection.
            FolderType t = (FolderType)0;
            if (value is Appointment) t = FolderType.Calendar;
            if (value is Contact) t = FolderType.Contact;
            if (value is Task) t = FolderType.Task;

            if (t != desiredType)
                throw new ArgumentException("The item is not of the required type.");

            // If item is new, then set AddNew code to false, set changed flag and add to the collection.
            if (value.isNew == true)
            {
                int id = IndexOf(value);
                value.isNew = false;
                value.isAdded = true;
                return id;
            }
            else
                throw new ArgumentException("The PimItem was already added to this PimItemCollection");
        }

        /// <summary>
        /// Adds a new item to the collection.
        /// </summary>
        /// <exception cref="NotSupportedException"><see cref="AllowNew"/> is <b>false</b>.</exception>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        /// <seealso cref="PimItem"/>
        public object AddNew()
        {
            if (this.AllowNew == false)
                throw new NotSupportedException("AllowNew is False");
            else if (this is AppointmentCollection)
            {
                Appointment item = new Appointment(this.folder);
                this.Add(item);
                return item;
            }
            else if (this is ContactCollection)
            {
                Contact item = new Contact(this.folder);
                this.Add(item);
                return item;
            }
            else if (this is TaskCollection)
            {
                Task item = new Task(this.folder);
                this.Add(item);
                return item;
            }
            else
                return null;
        }



        /// <summary>
        /// Gets or sets the item in the <paramref name="index"/> position.
        /// </summary>
        /// <param name="index">The zero-based index of the <see cref="PimItem"/> to get.</param>
        /// <returns>The <see cref="PimItem"/> stored at the <paramref name="index"/> position.</returns>
        /// <exception cref="ArgumentOutOfRangeException"> <paramref name="index"/> is out of range.</exception>
        /// <exception cref="NotSupportedException">Setting an item at a specific index is not supported.</exception>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        /// <seealso cref="PimItem"/>
        public PimItem this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException();
                object obj;
                collection.Item(index + 1, out obj);
                return CreateItem(obj);
            }
            set
            {
                throw new NotSupportedException("Setting items at a specific index is not supported. Use the Add method instead.");
            }
        }

        /// <summary>
        /// Sorts the contents of the collection in the directions specified.
        /// </summary>
        /// <param name="propertyName">The <see cref="PimItem"/> to sort by.</param>
        /// <param name="descending">Sort <b>true</b> is descending, <b>false</b> is ascending.</param>
        /// <returns><b>true</b> if the sort was successfull otherwise, <b>false</b>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="propertyName"/> is a null reference.</exception>
        /// <exception cref="NotSupportedException"><paramref name="propertyName"/> is invalid.</exception>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        /// <seealso cref="PimItem"/>
        public bool Sort(string propertyName, bool descending)
        {
            if (propertyName == null)
                throw new ArgumentNullException("propertyName", "Cannot sort with invalid property name (NULL).");
            PropertyDescriptorCollection props;

            string colName = propertyName;
            if (!propertyName.StartsWith("["))
            {
                colName = "[" + propertyName + "]";
            }
            collection.Sort(colName, descending);
            isSorted = true;
            sortDirection = descending == true ? ListSortDirection.Descending : ListSortDirection.Ascending;
            switch (folder.folderType)
            {
                case FolderType.Calendar:
                    props = TypeDescriptor.GetProperties(new Appointment());
                    sortProp = props.Find(propertyName, true);
                    break;

                case FolderType.Contact:
                    props = TypeDescriptor.GetProperties(new Contact());
                    sortProp = props.Find(propertyName, true);
                    break;

                case FolderType.Task:
                    props = TypeDescriptor.GetProperties(new Task());
                    sortProp = props.Find(propertyName, true);
                    break;

                default:
                    OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, null));
                    return false;

            }

            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, null));
            return true;
        }

        /// <summary>
        /// Sorts the contents of the collection in ascending order.
        /// </summary>
        /// <param name="propertyName">The property of the <see cref="PimItem"/> to sort by.</param>
        /// <exception cref="ArgumentNullException"><paramref name="propertyName"/> is a null reference.</exception>
        /// <exception cref="NotSupportedException"><paramref name="propertyName"/> is invalid.</exception>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        /// <seealso cref="PimItem"/>
        public void Sort(string propertyName)
        {
            Sort(propertyName, false);
        }

        /// <summary>
        /// Finds the first item in the collection that matches the restriction string passed.
        /// </summary>
        /// <param name="restriction">The restriction string.</param>
        /// <returns>The <see cref="PimItem"/> that matches the restriction string or
        /// <b>null</b> if no item matches the restriction string.</returns>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        /// <example>The following example shows how to use a restriction string with
        /// the <see cref="Find(string)"/> and <see cref="FindNext"/> methods:
        /// <code>
        /// private static void FindContacts(PocketOutlook.OutlookSession session) 
        /// {
        ///     // Calls Find on the collection passed in. In this case we are searching all 
        ///     // contacts in the Contacts folder for the name Jane Doe.
        ///     PimItem item = session.Contacts.Items.Find("[FileAs]=\"Jane Doe\"");
        ///     if (item != null)
        ///     {
        ///        MessageBox.Show("Found contact: " + ((PocketOutlook.Contact)item).FileAs);
        ///     }
        ///     else
        ///         MessageBox.Show("Couldn't find Jane Doe");
        ///
        ///     //Find another item that matches the same restriction string.
        ///     PimItem next = session.Contacts.Items.FindNext();
        /// }
        /// </code>
        /// </example>
        /// <remarks>
        /// The syntax of an item restriction string is:
        /// <code>
        ///  [{property}]="{value}"
        ///  
        /// property- the name of the property to search
        /// value   - the value being searched on.
        /// </code>
        /// </remarks>
        /// <seealso cref="PimItemCollection.FindNext"/>
        /// <seealso cref="PimItemCollection.Restrict"/>
        /// <seealso cref="PimItem"/>
        public PimItem Find(string restriction)
        {
            object obj;
            collection.Find(restriction, out obj);
            return CreateItem(obj);
        }

        /// <summary>
        /// When called after <see cref="Find(string)"/>, finds the next matching item in the collection 
        /// that matches the restriction string passed to the <see cref="Find(string)"/> method.
        /// </summary>
        /// <returns>The <see cref="PimItem"/> that matches the restriction string or
        /// <b>null</b> if no item matches the restriction string.</returns>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        /// <seealso cref="PimItemCollection.Find(string)"/>
        public PimItem FindNext()
        {
            object obj;
            collection.FindNext(out obj);
            return CreateItem(obj);
        }

        /// <summary>
        /// Returns the index position of an item.
        /// </summary>
        /// <param name="value">The <see cref="PimItem"/> in the <see cref="PimItemCollection"/> collection</param>
        /// <returns>The index of <paramref name="value"/> if found in the list; otherwise, -1.</returns>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        /// <seealso cref="PimItem"/>
        public int IndexOf(PimItem value)
        {
            return IndexOf(value.ItemId);
        }
        internal int IndexOf(ItemId id)
        {
            int index;
            if (Utilities.IsMagneto == true)
            {
                int hr = GetItemIndexFromOid(Marshal2.GetIUnknownForObject(collection).ToInt32(), id.poomId, out index);
                return (hr == 0) ? index : -1;
            }
            else
            {
                int oid = id.poomId;

                int c = Count;
                for (int i = 0; i < c; i++)
                {
                    PimItem item = this[i];
                    if (oid == item.GetOid())
                    {
                        item.Dispose();
                        return i;
                    }
                    item.Dispose();
                }
                return -1;
            }
        }
        /// <summary>
        /// Returns the index position of an item.
        /// </summary>
        /// <param name="item">The <see cref="PimItem"/> instance in the <see cref="PimItemCollection"/> collection</param>
        /// <returns>The index of <paramref name="item"/> if found in the list; otherwise, -1.</returns>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        /// <seealso cref="PimItem"/>
        public int IndexOf(object item)
        {
            return IndexOf((PimItem)item);
        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="value">The <see cref="PimItem"/> to remove.</param>
        /// <exception cref="NotSupportedException">The collection does not support items being removed.</exception>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        /// <seealso cref="PimItem"/>
        public void Remove(PimItem value)
        {
            if (value != null)
                value.Delete();

        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="item">The <see cref="PimItem"/> to remove.</param>
        /// <exception cref="NotSupportedException">The collection does not support items being removed.</exception>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        /// <seealso cref="PimItem"/>
        public void Remove(object item)
        {
            Remove((PimItem)item);
        }

        /// <summary>
        /// Removes the item at the <paramref name="index"/> position from the
        /// collection.
        /// </summary>
        /// <param name="index">The index of the item to remove.</param>
        /// <exception cref="NotSupportedException">The collection does not support items being removed.</exception>
        /// <exception cref="IndexOutOfRangeException"><paramref name="index"/> is out of range.</exception>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        public void RemoveAt(int index)
        {
            if (index < 0 || index >= Count)
            {
                throw new IndexOutOfRangeException("Index (" + index.ToString() + ") is out of range.");
            }
            collection.Remove(index + 1);
            if (listChanged != null)
            {
                listChanged(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
            }
        }
        /// <summary>
        /// Restricts the contents of the collection to items that match a filter. 
        /// </summary>
        /// <param name="restriction">The restriction string.</param>
        /// <returns>A <see cref="PimItemCollection"/> that matches the restriction string 
        /// or <b>null</b> if there aren't any matching items.</returns>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        /// <remarks>
        /// Item filters are specified as a string.
        /// 
        /// <code>
        /// [{property}]="{value}"
        ///  
        /// property	Name of the property to restrict the collection on.
        /// value		The value being filtered by.
        /// </code>
        /// </remarks>
        /// <seealso cref="PimItemCollection.Find(string)"/>
        /// <seealso cref="PimItemCollection.FindNext"/>
        /// <seealso cref="PimItem"/>
        public PimItemCollection Restrict(string restriction)
        {
            IPOutlookItemCollection ipOutlookItemCollection;
            collection.Restrict(restriction, out ipOutlookItemCollection);

            if (ipOutlookItemCollection == null)
            {
                return null;
            }
            
            switch (folder.folderType)
            {
                case FolderType.Calendar:
                    return new AppointmentCollection(application, folder, ipOutlookItemCollection);

                case FolderType.Contact:
                    return new ContactCollection(application, folder, ipOutlookItemCollection);

                case FolderType.Task:
                    return new TaskCollection(application, folder, ipOutlookItemCollection);
                default:
                    return new PimItemCollection(application, folder, ipOutlookItemCollection);
            }
        }
        private PimItem CreateItem(object value)
        {
            if (value == null)
                return null;
            if (value is IAppointment)
            {
                return new Appointment((IAppointment)value);
            }
            if (value is IContact)
            {
                return new Contact((IContact)value);
            }
            if (value is ITask)
            {
                return new Task((ITask)value);
            }
            return null;
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="PimItemCollection"/> is read-only.
        /// </summary>
        /// <value><b>false</b> - the <see cref="PimItemCollection"/> is never read-only.</value>
        bool System.Collections.IList.IsReadOnly
        {
            get { return false; }
        }


        object System.Collections.IList.this[int index]
        {
            get { return this[index]; }
            set { }
        }

        /// <summary>
        /// Inserts a <see cref="PimItem"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted. </param>
        /// <param name="value">The <see cref="PimItem"/> to insert. </param>
        /// <remarks>
        /// <para>This method is not available for this object. If you call Insert, an exception is thrown.</para>
        /// </remarks>
        void System.Collections.IList.Insert(int index, object value)
        {
            Insert(index, (PimItem)value);
        }
        /// <summary>
        /// This method is not available for this object. If you call Insert, an exception is thrown.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="value">The <see cref="PimItem"/> to insert.</param>
        /// <exception cref="NotSupportedException">If this method is called an exception is thrown.</exception>
        protected void Insert(int index, PimItem value)
        {
            throw new NotSupportedException("Insert() is not supported with Managed POOM.");
        }

        /// <summary>
        /// Determines whether an item is in the <see cref="PimItemCollection"/>.
        /// </summary>
        /// <param name="value">The item to find in the <see cref="PimItemCollection"/>.</param>
        /// <returns><b>true</b> if the item is in the <see cref="PimItemCollection"/> otherwise, <b>false</b>.</returns>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        /// <seealso cref="PimItem"/>
        public bool Contains(object value)
        {
            return Contains((PimItem)value);
        }

        /// <summary>
        /// Determines whether an item is in the <see cref="PimItemCollection"/>.
        /// </summary>
        /// <param name="value">The item to find in the <see cref="PimItemCollection"/>.</param>
        /// <returns><b>true</b> if the item is in the <see cref="PimItemCollection"/> otherwise, <b>false</b>.</returns>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        /// <seealso cref="PimItem"/>
        public bool Contains(PimItem value)
        {
            return (IndexOf(value) == -1) ? false : true;
        }

        /// <summary>
        /// Removes all items from the <see cref="PimItemCollection"/>.
        /// </summary>
        /// <exception cref="NotSupportedException"><see cref="AllowRemove"/> is <b>false</b>.</exception>
        /// <exception cref="ObjectDisposedException">The <see cref="PimItemCollection"/> is disposed.</exception>
        /// <seealso cref="AllowRemove"/>
        public void Clear()
        {
            if (!AllowRemove)
                throw new NotSupportedException("Cannot remove items from this collection.");
            int c = Count;
            for (int i = 0; i < c; i++)
                RemoveAt(0);
        }




        /// <summary>
        /// Gets a value indicating whether the <see cref="PimItemCollection"/> has a fixed size.
        /// </summary>
        /// <value><b>false</b> - the <see cref="PimItemCollection"/> never has a fixed size.</value>
        public virtual bool IsFixedSize
        {
            get
            {
                return false;
            }
        }


        #endregion

        #region ICollection Members

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }
        /// <summary>
        /// Copies the elements of the <see cref="PimItemCollection"/> to an <see cref="Array"/>, starting at a particular <b>Array</b> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="Array"/> that is the destination of the
        /// <see cref="PimItem"/>s copied from <see cref="PimItemCollection"/>. The <b>Array</b> must have zero-based indexing.</param>
        /// <param name="index">The zero-based index in array at which copying begins.</param>
        /// <exception cref="ArgumentNullException"><paramref name="array"/> cannot be a null reference.</exception>
        /// <exception cref="ArgumentException"><paramref name="array"/> is multidimensional.</exception>
        /// <exception cref="ArgumentException"> <paramref name="array"/> is not long enough ( <paramref name="array"/>.Length - <paramref name="index"/> &lt; this.Count).</exception>
        /// <exception cref="ArgumentOutOfRangeException"> <paramref name="index"/> is outside the range of valid indexes for <paramref name="array"/>.</exception>
        void ICollection.CopyTo(Array array, int index)
        {
            // Validate the arguments.
            if (array == null)
                throw new ArgumentNullException("array", "Null array reference");
            if (index < 0)
                throw new ArgumentOutOfRangeException("Index is out of range");
            if (array.Rank > 1)
                throw new ArgumentException("Array is multi-dimensional", "array");
            if (index + this.Count > array.Length)
                throw new ArgumentException("Array is not long enough", "array");

            // Copy the items over to the array.
            foreach (object item in this)
            {
                array.SetValue(item, index);
                index++;
            }
        }

        /// <summary>
        /// Copies the elements of the <see cref="PimItemCollection"/> to an array of <see cref="PimItem"/>s, starting at a particular 
        /// <b>Array</b> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="Array"/> that is the destination of the
        /// <see cref="PimItem"/>s copied from <see cref="PimItemCollection"/>. The <b>Array</b> must have zero-based indexing.</param>
        /// <param name="index">The zero-based index in array at which copying begins.</param>
        /// <exception cref="ArgumentNullException"><paramref name="array"/> cannot be a null reference.</exception>
        /// <exception cref="ArgumentException"><paramref name="array"/> is multidimensional.</exception>
        /// <exception cref="ArgumentException"> <paramref name="array"/> is not long enough ( <paramref name="array"/>.Length - <paramref name="index"/> &lt; this.Count).</exception>
        /// <exception cref="ArgumentOutOfRangeException"> <paramref name="index"/> is outside the range of valid indexes for <paramref name="array"/>.</exception>
        /// <seealso cref="PimItem"/>
        public void CopyTo(PimItem[] array, int index)
        {
            // Validate the arguments.
            if (array == null)
                throw new ArgumentNullException("array", "Null array reference");
            if (index < 0)
                throw new ArgumentOutOfRangeException("Index is out of range");
            if (array.Rank > 1)
                throw new ArgumentException("Array is multi-dimensional", "array");
            if (index + this.Count > array.Length)
                throw new ArgumentException("Array is not long enough", "array");

            // Copy the items over to the array.
            foreach (object item in this)
            {
                array.SetValue(item, index);
                index++;
            }
        }

        object ICollection.SyncRoot
        {
            get
            {
                return this;
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return new PimItemEnumerator(this);
        }

        private class PimItemEnumerator : System.Collections.IEnumerator
        {
            #region Member Variables
            private int position = -1;
            private PimItemCollection m_items;    // Reference to the data storage.
            private PimItem m_current;        // Current property.
            #endregion
            #region Constructors

            public PimItemEnumerator(PimItemCollection items)
            {
                this.m_items = items;
            }

            #endregion

            #region Implementing IEnumerator

            public void Reset()
            {
                position = -1;
            }

            // Declare the MoveNext method required by IEnumerator:
            public bool MoveNext()
            {
                try
                {
                    position++;
                    m_current = m_items[position];
                    if (m_current != null)
                        return true;
                    else
                        return false;
                }
                catch
                {
                    m_current = null;
                    return false;
                }
            }

            public object Current
            {
                get { return (m_current); }
            }

            #endregion
        }
        #endregion
        #region IBindingList Members
        void IBindingList.AddIndex(PropertyDescriptor property)
        {

        }

        /// <summary>
        /// Gets a value that indicates whether you can add items to the list using the
        /// AddNew method.
        /// </summary>
        /// <value>Always <b>true</b>.</value>
        public bool AllowNew
        {
            get
            {
                return allowNew;
            }
        }

        /// <summary>
        /// Sorts the list based on a <see cref="PropertyDescriptor"/> and a <see cref="ListSortDirection"/>.
        /// </summary>
        /// <param name="property">The property to sort by.</param>
        /// <param name="direction">The direction of the sort.</param>
        public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            if (this.SupportsSorting == false)
                throw new NotSupportedException("ApplySort is not supported because SupportsSorting is false.");
            if (property == null)
                throw new ArgumentNullException("property", "Cannot ApplySort with invalid property (NULL)");

            this.Sort(property.Name, direction == ListSortDirection.Descending);
        }


        /// <summary>
        /// Gets the property the list is sorted by.
        /// </summary>
        public virtual PropertyDescriptor SortProperty
        {
            get
            {
                return this.sortProp;
            }
        }

        /// <summary>
        /// Returns the index of the first item whose property has the given value.
        /// </summary>
        /// <param name="property">The property to search on.</param>
        /// <param name="key">The value to search for.</param>
        /// <returns>The index of the matching item, or -1 if none matches.</returns>
        public virtual int Find(PropertyDescriptor property, object key)
        {
            object obj;
            string[] colName = { "[", property.Name, "]=\"", key.ToString(), "\"" };
            string[] target = colName;
            string restriction = String.Concat(target);
            collection.Find(restriction, out obj);
            if (obj == null)
            {
                return -1;
            }
            PimItem item = this.CreateItem(obj);
            int index = this.IndexOf(item);
            item.Dispose();
            return index;
        }


        /// <summary>
        /// Gets a value indicating whether the items in the list can be sorted.
        /// </summary>
        /// <value>true</value>
        ///
        public bool SupportsSorting
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the list is sorted.
        /// </summary>
        /// <value><b>true</b> once the list has been sorted with <see cref="PimItemCollection.Sort(string, bool)"/>; otherwise, <b>false</b>.</value>
        public bool IsSorted
        {
            get
            {
                return this.isSorted;
            }
        }

        /// <summary>
        /// Gets a value indicating whether you can remove items from the list.
        /// </summary>
        /// <value>true.</value>
        public bool AllowRemove
        {   //Remove Items is Available.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this list supports searching.
        /// </summary>
        /// <value>true</value>
        public bool SupportsSearching
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the direction the list items are sorted.
        /// </summary>
        /// <value>The direction of the last sort; ascending by default.</value>
        public ListSortDirection SortDirection
        {
            get
            {
                return sortDirection;
            }
        }
        /// <summary>
        /// Occurs when this <see cref="PimItemCollection" /> is changed.
        /// </summary>
        public event ListChangedEventHandler ListChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                listChanged = (ListChangedEventHandler)Delegate.Combine(listChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                listChanged = (ListChangedEventHandler)Delegate.Remove(listChanged, value);
            }
        }
        internal void OnListChanged(ListChangedEventArgs e)
        {
            if (listChanged != null)
            {
                listChanged(this, e);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the list supports change notification.
        /// </summary>
        /// <value>true</value>
        /// <seealso cref="PimItemCollection.ListChanged" />
        /// <seealso cref="PimItemCollection.ItemAdded"/>
        /// <seealso cref="PimItemCollection.ItemChanged"/>
        /// <seealso cref="PimItemCollection.ItemDeleted"/>
        public bool SupportsChangeNotification
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Removes any sort applied.
        /// </summary>
        /// <remarks>
        /// This method was added to <b>PimItemCollection</b> because the <b>ListChanged</b> event can signal that the entire 
        /// list was reset by returning a <see cref="ListChangedEventArgs.ListChangedType"/> of <b>ListChangedType.Reset</b>. 
        /// However, at the time of the ListChanged event, the user does not have access to PropertyDescriptor to enumerate 
        /// the sorted collection. The RemoveSort method notifies any listener to the ListChanged event that the list has been
        /// reset. The user can then enumerate the collection as necessary.
        /// </remarks>
        /// <exception cref="NotSupportedException"><see cref="PimItemCollection.SupportsSorting"/> is <b>false</b>.</exception>
        public void RemoveSort()
        {
            if (this.SupportsSorting == false)
                throw new NotSupportedException("RemoveSort is not supported.");
            if (listChanged != null)
                listChanged(this, new ListChangedEventArgs(ListChangedType.Reset, null));
        }
        #region non-supported or unavailible methods

        /// <summary>
        /// Gets a value indicating whether you can update items in the list.
        /// </summary>
        /// <value>Always true.</value>
        public bool AllowEdit
        {

            get
            {
                return true;
            }
        }

        /// <summary>
        /// Removes a search index; has no effect.
        /// </summary>
        /// <param name="property">The property whose index is removed.</param>
        public void RemoveIndex(PropertyDescriptor property)
        {

        }
        #endregion

        internal void ItemRemoved(object sender, ItemEventArgs e)
        {
            if (this.listChanged != null)
            {
                this.listChanged(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, e.Index));
            }
        }

        private PimItemEventHandler itemAdded;
        /// <summary>
        /// Occurs when a <see cref="PimItem"/> is added to the <see cref="PimItemCollection"/>.
        /// </summary>
        public event PimItemEventHandler ItemAdded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.itemAdded += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.itemAdded -= value; }
        }
        internal void OnItemAdded(PimItemEventArgs e)
        {
            if (this.itemAdded != null)
            {
                this.itemAdded(this, e);
            }
            if (!e.local && (this.listChanged != null))
            {
                this.listChanged(this, new ListChangedEventArgs(ListChangedType.ItemAdded, this.IndexOf(e.ItemId)));
            }
        }


        private PimItemEventHandler itemChanged;
        /// <summary>
        /// Occurs when a <see cref="PimItem"/> in the <see cref="PimItemCollection"/> has changed.
        /// </summary>
        public event PimItemEventHandler ItemChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.itemChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.itemChanged -= value; }
        }
        internal void OnItemChanged(PimItemEventArgs e)
        {
            if (this.itemChanged != null)
            {
                this.itemChanged(this, e);
            }
            if (!e.local && (this.listChanged != null))
            {
                this.listChanged(this, new ListChangedEventArgs(ListChangedType.ItemChanged, this.IndexOf(e.ItemId)));
            }
        }


        private PimItemEventHandler itemDeleted;
        /// <summary>
        /// Occurs when a <see cref="PimItem"/> has been deleted from the <see cref="PimItemCollection"/>.
        /// </summary>
        public event PimItemEventHandler ItemDeleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.itemDeleted += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.itemDeleted -= value; }
        }
        internal void OnItemDeleted(PimItemEventArgs e)
        {
            if (this.itemDeleted != null)
            {
                this.itemDeleted(this, e);
            }
            if (!e.local && (this.listChanged != null))
            {
                this.listChanged(this, new ListChangedEventArgs(ListChangedType.Reset, null));
            }
        }
        #endregion
        [DllImport("pimstore.dll", EntryPoint = "GetItemIndexFromOid", SetLastError = true)]
        private static extern int GetItemIndexFromOid(int pItems, int oidPIM, out int pdwIndex);

    }

    /// <summary>
    /// A collection of <see cref="Appointment"/>s.
    /// </summary>
    public class AppointmentCollection : PimItemCollection
    {
        internal AppointmentCollection(IPOutlookApp application, Folder folder) : base(application, folder) { }

        internal AppointmentCollection(IPOutlookApp application, Folder folder, IPOutlookItemCollection collection) : base(application, folder, collection) { }

        /// <summary>
        /// Gets the item at the specified index.
        /// </summary>
        /// <value>The <see cref="Appointment"/> at the specified <paramref name="index"/>.</value>
        /// <exception cref="ArgumentOutOfRangeException"> <paramref name="index"/> is out of range.</exception>
        /// <exception cref="ObjectDisposedException">The <see cref="AppointmentCollection"/> is disposed.</exception>
        /// <seealso cref="Appointment"/>
        public new Appointment this[int index]
        {
            get
            {
                return (Appointment)base[index];
            }
        }

        /// <summary>
        /// Adds an item to this collection.
        /// </summary>
        /// <returns>The index of value in the collection.</returns>
        /// <exception cref="NotSupportedException"><see cref="PimItemCollection.AllowNew"/> is <b>false</b>.</exception>
        /// <exception cref="ObjectDisposedException">The <see cref="AppointmentCollection"/> is disposed.</exception>
        /// <seealso cref="Appointment"/>
        /// <seealso cref="PimItemCollection.AllowNew"/>
        public override int Add(PimItem value)
        {
            return Add(value, FolderType.Calendar);
        }

        /// <summary>
        /// Adds a new item to the collection.
        /// </summary>
        /// <exception cref="NotSupportedException"><see cref="PimItemCollection.AllowNew"/> is <b>false</b>.</exception>
        /// <exception cref="ObjectDisposedException">The <see cref="AppointmentCollection"/> is disposed.</exception>
        /// <seealso cref="Appointment"/>
        public new Appointment AddNew()
        {
            if (AllowNew)
            {
                Appointment a = new Appointment(folder);
                Add(a);
                return a;
            }
            else
                return (Appointment)base.AddNew();
        }

        /// <summary>
        /// Determines whether an item is in the <see cref="AppointmentCollection"/>.
        /// </summary>
        /// <param name="item">The <see cref="Appointment"/> to find in the <see cref="AppointmentCollection"/>.</param>
        /// <returns><b>true</b> if the item is in the <see cref="AppointmentCollection"/> otherwise, <b>false</b>.</returns>
        /// <exception cref="ObjectDisposedException">The <see cref="AppointmentCollection"/> is disposed.</exception>
        /// <seealso cref="Appointment"/>
        public bool Contains(Appointment item)
        {
            return base.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the <see cref="AppointmentCollection"/> to an array of <see cref="Appointment"/>s, starting at a particular 
        /// <b>Array</b> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="Array"/> that is the destination of the
        /// <see cref="Appointment"/>s copied from <see cref="AppointmentCollection"/>. The <b>Array</b> must have zero-based indexing.</param>
        /// <param name="index">The zero-based index in array at which copying begins.</param>
        /// <exception cref="ArgumentNullException"><paramref name="array"/> cannot be a null reference.</exception>
        /// <exception cref="ArgumentException"><paramref name="array"/> is multidimensional.</exception>
        /// <exception cref="ArgumentException"> <paramref name="array"/> is not long enough ( <paramref name="array"/>.Length - <paramref name="index"/> &lt; this.Count).</exception>
        /// <exception cref="ArgumentOutOfRangeException"> <paramref name="index"/> is outside the range of valid indexes for <paramref name="array"/>.</exception>
        /// <exception cref="ObjectDisposedException">The <see cref="AppointmentCollection"/> is disposed.</exception>
        /// <seealso cref="Appointment"/>
        public void CopyTo(Appointment[] array, int index)
        {
            // Validate the arguments.
            if (array == null)
                throw new ArgumentNullException("array", "Null array reference");
            if (index < 0)
                throw new ArgumentOutOfRangeException("Index is out of range");
            if (array.Rank > 1)
                throw new ArgumentException("Array is multi-dimensional", "array");
            if (index + this.Count > array.Length)
                throw new ArgumentException("Array is not long enough", "array");

            foreach (object item in this)
            {
                array.SetValue(item, index);
                index++;
            }
        }

        /// <summary>
        /// Removes an item from the <see cref="AppointmentCollection"/>.
        /// </summary>
        /// <param name="item">The <see cref="Appointment"/> to remove.</param>
        /// <exception cref="NotSupportedException"><see cref="PimItemCollection.AllowRemove"/> is <b>false</b>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"> <paramref name="item"/> is outside the range of valid indexes for this <see cref="AppointmentCollection"/>.</exception>
        /// <exception cref="ObjectDisposedException">The <see cref="AppointmentCollection"/> is disposed.</exception>
        /// <seealso cref="Appointment"/>
        /// <seealso cref="PimItemCollection.AllowRemove"/>
        public void Remove(Appointment item)
        {
            base.Remove(item);
        }

        /// <summary>
        /// Restricts the contents of the collection to items that match a filter. 
        /// </summary>
        /// <param name="restriction">The restriction string.</param>
        /// <returns>An <see cref="AppointmentCollection"/> that matches the restriction string 
        /// or <b>null</b> if there aren't any matching items.</returns>
        /// <exception cref="ObjectDisposedException">The <see cref="AppointmentCollection"/> is disposed.</exception>
        /// <seealso cref="Appointment"/>
        public new AppointmentCollection Restrict(string restriction)
        {
            IPOutlookItemCollection ipOutlookItemCollection;
            collection.Restrict(restriction, out ipOutlookItemCollection);

            if (ipOutlookItemCollection != null)
            {
                return new AppointmentCollection(application, folder, ipOutlookItemCollection);
            }
            return null;
        }
    } // End AppointmentCollection
} // End PocketOutlook
