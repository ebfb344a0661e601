using System;
using System.Runtime.InteropServices;
using InTheHand.MAPI;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// The base class of the messages in a message store. A message is opened from the store only
    /// while it is read or written; its <see cref="ItemId"/> is its entry id in the store.
    /// </summary>
    public abstract class Message
    {
        private const uint PR_ENTRYID = 0x0FFF0102;
        private const uint PR_PARENT_ENTRYID = 0x0E090102;
        // SaveChanges flag: the message stays open for further changes
        private const uint KEEP_OPEN_READWRITE = 0x2;
        // CopyMessages flag: the messages leave their folder
        private const uint MESSAGE_MOVE = 0x1;

        internal IMessage message;
        private ItemId itemId;
        // entry id of the folder the message lies in
        private byte[] parentId;

        /// <summary>
        /// A new message, not yet in the store.
        /// </summary>
        protected Message()
        {
        }

        /// <summary>
        /// The message with the entry id id.
        /// </summary>
        protected Message(ItemId id)
        {
            itemId = id;
        }

        /// <summary>
        /// Gets the id of the message in the store; null until the message is saved.
        /// </summary>
        public ItemId ItemId
        {
            get { return itemId; }
        }

        internal virtual void SyncRecipients()
        {
        }

        internal void OpenNativeMessage()
        {
            int type;
            IntPtr ptr;
            MAPIUtilities.MessageStore.session.OpenEntry(itemId.mapiId.Length, itemId.mapiId, 0, 0, out type, out ptr);
            message = (IMessage)Marshal2.GetTypedObjectForIUnknown(ptr, typeof(IMessage));
        }

        internal void CreateNativeMessage(IMAPIFolder folder)
        {
            IntPtr ptr;
            folder.CreateMessage(0, 0, out ptr);
            message = (IMessage)Marshal2.GetTypedObjectForIUnknown(ptr, typeof(IMessage));
        }

        /// <summary>
        /// Keeps what every message needs while closed: the folder it lies in.
        /// </summary>
        internal void CacheProperties()
        {
            parentId = (byte[])MAPIUtilities.GetSingleProperty(message, PR_PARENT_ENTRYID);
        }

        internal void SavePropertiesToNativeObject()
        {
            message.SaveChanges(KEEP_OPEN_READWRITE);
            itemId = new ItemId((byte[])MAPIUtilities.GetSingleProperty(message, PR_ENTRYID));
            CacheProperties();
        }

        internal void CloseNativeMessage()
        {
            if (message != null)
            {
                Marshal2.ReleaseComObject(message);
                message = null;
            }
        }

        /// <summary>
        /// Deletes the message from the store.
        /// </summary>
        public void Delete()
        {
            if (itemId != null)
            {
                OnParentFolder(null);
                itemId = null;
            }
        }

        internal void MoveTo(SmsMessageFolder destination)
        {
            OnParentFolder(destination.folder);
            parentId = (byte[])MAPIUtilities.GetSingleProperty(destination.folder, PR_ENTRYID);
        }

        /// <summary>
        /// Deletes the message from the folder it lies in (destination null) or moves it to destination.
        /// </summary>
        private void OnParentFolder(IMAPIFolder destination)
        {
            int type;
            IntPtr ptr;
            MAPIUtilities.MessageStore.session.OpenEntry(parentId.Length, parentId, 0, 0, out type, out ptr);
            IMAPIFolder parent = (IMAPIFolder)Marshal2.GetTypedObjectForIUnknown(ptr, typeof(IMAPIFolder));

            // ENTRYLIST { cValues, lpbin } naming one SBINARY { cb, lpb } with the entry id after it
            byte[] id = itemId.mapiId;
            IntPtr binary = NativeMethods.AllocMapi(8 + id.Length);
            Marshal.WriteInt32(binary, 0, id.Length);
            Marshal.WriteInt32(binary, 4, binary.ToInt32() + 8);
            Marshal.Copy(id, 0, new IntPtr(binary.ToInt64() + 8), id.Length);
            byte[] list = new byte[8];
            BitConverter.GetBytes(1).CopyTo(list, 0);
            BitConverter.GetBytes(binary.ToInt32()).CopyTo(list, 4);
            try
            {
                if (destination == null)
                    parent.DeleteMessages(list, 0, 0, 0);
                else
                    parent.CopyMessages(list, 0, destination, 0, 0, MESSAGE_MOVE);
            }
            finally
            {
                NativeMethods.MAPIFreeBuffer(binary);
                Marshal2.ReleaseComObject(parent);
            }
        }
    }
}
