using System;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsMobile.PocketOutlook;

namespace InTheHand.WindowsCE
{
    /// <summary>
    /// A database of a volume, read record by record from its first record.
    /// </summary>
    internal class Database : IDisposable
    {
        // dwFlags of CeOpenDatabaseEx: each read moves to the next record
        private const int CEDB_AUTOINCREMENT = 0x1;
        // dwFlags of CeReadRecordPropsEx: the system allocates the buffer
        private const int CEDB_ALLOWREALLOC = 0x1;
        // size of a CEPROPVAL
        private const int PropValSize = 16;

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr CeOpenDatabaseEx(CEGuid pceguid, ref int poid, string lpszName, int propid, int dwFlags, IntPtr pRequest);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int CeReadRecordPropsEx(IntPtr hDbase, int dwFlags, out short lpcPropID, uint[] rgPropID, ref IntPtr lplpBuffer, ref int lpcbBuffer, IntPtr hHeap);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        private string name;
        private CEGuid volume;
        private IntPtr handle = IntPtr.Zero;

        /// <summary>
        /// A database named name on the volume with the guid volume.
        /// </summary>
        public Database(string name, CEGuid volume)
        {
            this.name = name;
            this.volume = volume;
        }

        /// <summary>
        /// Whether the database is open.
        /// </summary>
        public bool IsOpen
        {
            get { return handle != IntPtr.Zero; }
        }

        /// <summary>
        /// Opens the database at its first record: on the database's volume when inVolume is true,
        /// otherwise in the object store.
        /// </summary>
        public void Open(bool inVolume)
        {
            int oid = 0;
            IntPtr h = CeOpenDatabaseEx(inVolume ? volume : CEGuid.System, ref oid, name, 0, CEDB_AUTOINCREMENT, IntPtr.Zero);
            if (h == INVALID_HANDLE_VALUE || h == IntPtr.Zero)
            {
                throw new ExternalException("Cannot open the database " + name, Marshal.GetLastWin32Error());
            }
            handle = h;
        }

        /// <summary>
        /// Reads the properties propIds (all when null) of the current record and moves to the
        /// next one; null once past the last record.
        /// </summary>
        public PropertyValue[] ReadRecord(uint[] propIds)
        {
            IntPtr buffer = IntPtr.Zero;
            int size = 0;
            short count;
            if (CeReadRecordPropsEx(handle, CEDB_ALLOWREALLOC, out count, propIds, ref buffer, ref size, IntPtr.Zero) == 0)
            {
                return null;
            }
            try
            {
                PropertyValue[] props = new PropertyValue[count];
                for (int i = 0; i < count; i++)
                {
                    props[i] = PropertyValue.FromHGlobal(new IntPtr(buffer.ToInt64() + i * PropValSize));
                }
                return props;
            }
            finally
            {
                Marshal2.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Closes the database.
        /// </summary>
        public void Close()
        {
            if (IsOpen)
            {
                CloseHandle(handle);
                handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Closes the database.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
