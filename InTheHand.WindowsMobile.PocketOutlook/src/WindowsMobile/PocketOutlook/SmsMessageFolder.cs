using System;
using InTheHand.MAPI;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// A folder of the SMS store (Inbox, Outbox, Drafts, Sent Items or Deleted Items).
    /// </summary>
    public class SmsMessageFolder : IDisposable
    {
        private const uint PR_ENTRYID = 0x0FFF0102;
        // SeekRow origin: the first row
        private const int BOOKMARK_BEGINNING = 0;

        internal SmsAccount account;
        internal IMAPIFolder folder;

        internal SmsMessageFolder(SmsAccount account, IMAPIFolder folder)
        {
            this.account = account;
            this.folder = folder;
        }

        /// <summary>
        /// Gets the number of messages in the folder.
        /// </summary>
        public int Count
        {
            get
            {
                IMAPITable table = OpenContents();
                try
                {
                    uint count;
                    table.GetRowCount(0, out count);
                    return (int)count;
                }
                finally
                {
                    Marshal2.ReleaseComObject(table);
                }
            }
        }

        /// <summary>
        /// Gets the message at index (from 0) in the folder.
        /// </summary>
        public SmsMessage this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException("index");
                IMAPITable table = OpenContents();
                try
                {
                    table.SetColumns(new uint[] { 1, PR_ENTRYID }, 0);
                    table.SeekRow(BOOKMARK_BEGINNING, index, 0);
                    PropertyValue[] row = MAPIUtilities.GetSingleRow(table);
                    return new SmsMessage(new ItemId((byte[])row[0].Value));
                }
                finally
                {
                    Marshal2.ReleaseComObject(table);
                }
            }
        }

        private IMAPITable OpenContents()
        {
            IntPtr ptr;
            folder.GetContentsTable(0, out ptr);
            return (IMAPITable)Marshal2.GetTypedObjectForIUnknown(ptr, typeof(IMAPITable));
        }

        /// <summary>
        /// Releases the folder.
        /// </summary>
        public void Dispose()
        {
            if (folder != null)
            {
                Marshal2.ReleaseComObject(folder);
                folder = null;
            }
        }
    }
}
