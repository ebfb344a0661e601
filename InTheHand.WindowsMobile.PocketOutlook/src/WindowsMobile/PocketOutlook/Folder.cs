using System;
using InTheHand.PimStore;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Represents a folder on a Windows Mobile device.
    /// </summary>
    public class Folder : MarshalByRefObject, IDisposable
    {
        internal IPOutlookApp application;
        internal IFolder folder;
        internal FolderType folderType;
        internal PimItemCollection itemCollection;

        internal Folder(IPOutlookApp application, FolderType type)
        {
            this.application = application;
            this.application.GetDefaultFolder(type, out folder);
            this.folderType = type;
            if (Utilities.IsMagneto)
            {
                if (type != FolderType.Infrared)
                {
                    IntPtr pItem;
                    Marshal2.QueryInterface(
                        new IntPtr(folder.GetHashCode()), ref Utilities.iidIItem, out pItem);
                    if (pItem != IntPtr.Zero)
                    {
                        IItem item = (IItem)Marshal2.GetTypedObjectForIUnknown(pItem, typeof(IItem));
                        IntPtr value = Marshal2.AllocHGlobal(16);
                        System.Runtime.InteropServices.Marshal.WriteInt32(value, 268501011);
                        System.Runtime.InteropServices.Marshal.WriteInt32(value, 2 * 4, 3);
                        item.SetProps(0, 1, value);
                        Marshal2.ReleaseComObject(item);
                        Marshal2.FreeHGlobal(value);
                    }
                }
            }
        }

        /// <summary>
        /// Finalises the <see cref="Folder"/> instance.
        /// </summary>
        ~Folder()
        {
            Dispose(false);

        }

        /// <summary>
        /// Disposes the <see cref="Folder"/> instance and all its resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by the this instance of <see cref="Folder"/>.
        /// </summary>
        /// <param name="disposing">Disposing of resources when <b>true</b>.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (folder != null)
            {
                Marshal2.ReleaseComObject(folder);
                folder = null;
            }
        }
    }


    /// <summary>
    /// Represents a folder of the type <b>FolderType.Calendar</b>.
    /// </summary>
    public class AppointmentFolder : Folder
    {
        internal AppointmentFolder(IPOutlookApp application)
            : base(application, FolderType.Calendar)
        {
        }

        /// <summary>
        /// Gets the <see cref="AppointmentCollection"/> associated with this <see cref="AppointmentFolder"/>.
        /// </summary>
        /// <value>An <see cref="AppointmentCollection"/> instance.</value>
        /// <seealso cref="AppointmentCollection"/>
        public AppointmentCollection Items
        {
            get
            {
                if ((itemCollection == null) || (itemCollection.collection == null))
                {
                    if (folder == null)
                    {
                        application.GetDefaultFolder(FolderType.Calendar, out folder);
                    }
                    itemCollection = new AppointmentCollection(application, this);
                }
                return (AppointmentCollection)itemCollection;
            }
        }
    }
}
