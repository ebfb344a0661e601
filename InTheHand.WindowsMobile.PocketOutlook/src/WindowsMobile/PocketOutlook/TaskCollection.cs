using System;
using InTheHand.PimStore;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Provides a collection of items residing in a <see cref="PocketOutlook.TaskFolder"/>.
    /// </summary>
    public class TaskCollection : PimItemCollection
    {
        internal TaskCollection(IPOutlookApp application, Folder folder)
            : base(application, folder)
        {
        }

        internal TaskCollection(IPOutlookApp application, Folder folder, IPOutlookItemCollection collection)
            : base(application, folder, collection)
        {
        }

        /// <summary>
        /// Gets or sets whether the collection should return recurring Tasks as individual items.
        /// </summary>
        /// <remarks>
        /// Set <see cref="PocketOutlook.TaskCollection.IncludeRecurrences"/> to true prior to calling <see cref="PocketOutlook.PimItemCollection.Restrict(string)"/> to populate a list of recurring tasks. The default value is false.
        /// </remarks>
        public bool IncludeRecurrences
        {
            get
            {
                bool b;
                collection.get_IncludeRecurrences(out b);
                return b;
            }
            set
            {
                collection.put_IncludeRecurrences(value);
                if (!value)
                {
                    OnListChanged(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.Reset, Count));
                }
            }
        }

        /// <summary>
        /// Gets a Task from the collection at the specified index.
        /// </summary>
        /// <param name="index">The index in the collection.</param>
        /// <returns>A Task.</returns>
        public new Task this[int index]
        {
            get
            {
                return (Task)base[index];
            }
        }

        /// <summary>
        /// Adds a Task to the collection. This may throw an exception if the task is not added to the same folder as the collection.
        /// </summary>
        /// <param name="value">The task to add.</param>
        /// <returns>The index the new Task was inserted at.</returns>
        public override int Add(PimItem value)
        {
            return Add(value, FolderType.Task);
        }

        /// <summary>
        /// Adds a new, unbound Task instance to the end of the collection.
        /// </summary>
        /// <returns>The new unbound instance of the Task.</returns>
        public new Task AddNew()
        {
            if (AllowNew)
            {
                Task p = new Task(folder);
                Add(p);
                return p;
            }
            return (Task)base.AddNew();
        }

        /// <summary>
        /// Determines whether an element is in the <see cref="TaskCollection"/>.
        /// </summary>
        /// <param name="item">The Task to locate in the collection. The element to locate can be a null reference.</param>
        /// <returns><b>true</b> if item is found in the collection; otherwise, <b>false</b>.</returns>
        public bool Contains(Task item)
        {
            return base.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the collection to an array, starting at a particular index.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional <see cref="System.Array"/> that is the destination of the elements copied from
        /// collection. The <see cref="System.Array"/> must have zero-based indexing. 
        /// </param>
        /// <param name="index">
        /// The zero-based index in array at which copying begins.
        /// </param>
        public void CopyTo(Task[] array, int index)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array", "Null array reference");
            }
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("Index is out of range");
            }
            if (array.Rank > 1)
            {
                throw new ArgumentException("Array is multi-dimensional", "array");
            }
            if ((index + this.Count) > array.Length)
            {
                throw new ArgumentException("Array is not long enough", "array");
            }
            foreach (object O in this)
            {
                array.SetValue(O, index);
                index++;
            }
        }

        /// <summary>
        /// Removes a task from the collection.
        /// </summary>
        /// <param name="item">The task to remove from the collection.</param>
        public void Remove(Task item)
        {
            base.Remove(item);
        }

        /// <summary>
        /// Returns a subset of this collection based on the restriction string parameter.
        /// By default, a restricted <see cref="TaskCollection"/> does not show recurring tasks.
        /// </summary>
        /// <param name="restriction">The restriction string.</param>
        /// <returns>A task collection interface to the restricted collection.
        /// </returns>
        /// <remarks>
        /// To include recurring tasks, set <see cref="PocketOutlook.TaskCollection.IncludeRecurrences"/> to <b>true</b> prior to calling this method.
        /// </remarks>
        public new TaskCollection Restrict(string restriction)
        {
            IPOutlookItemCollection c;
            collection.Restrict(restriction, out c);
            if (c == null)
            {
                return null;
            }
            return new TaskCollection(application, folder, c);
        }

    }

}
