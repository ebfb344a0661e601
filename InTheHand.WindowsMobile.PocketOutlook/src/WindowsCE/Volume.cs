using System;
using System.Runtime.InteropServices;

namespace InTheHand.WindowsCE
{
    /// <summary>
    /// A database volume: the object store, or a volume file mounted by path.
    /// </summary>
    internal class Volume : IDisposable
    {
        // dwFlags of CeMountDBVol
        private const int OPEN_EXISTING = 3;
        private const int OPEN_ALWAYS = 4;

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool CeMountDBVol([In, Out] CEGuid pceguid, string lpszDBVol, int dwFlags);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool CeUnmountDBVol(CEGuid pceguid);

        private CEGuid guid = CEGuid.Invalid;
        private bool mounted;

        /// <summary>
        /// The volume's guid; <see cref="CEGuid.Invalid"/> while it is not open.
        /// </summary>
        public CEGuid Guid
        {
            get { return guid; }
        }

        /// <summary>
        /// Opens the object store.
        /// </summary>
        public void Open()
        {
            Close();
            guid = CEGuid.System;
        }

        /// <summary>
        /// Mounts the existing volume file at path.
        /// </summary>
        public void Open(string path)
        {
            Open(path, false);
        }

        /// <summary>
        /// Mounts the volume file at path, creating it first when create is true and it is missing.
        /// </summary>
        public void Open(string path, bool create)
        {
            Close();
            CEGuid g = new CEGuid();
            if (!CeMountDBVol(g, path, create ? OPEN_ALWAYS : OPEN_EXISTING))
            {
                throw new ExternalException("Cannot mount the volume " + path, Marshal.GetLastWin32Error());
            }
            guid = g;
            mounted = true;
        }

        /// <summary>
        /// Unmounts a mounted volume.
        /// </summary>
        public void Close()
        {
            if (mounted)
            {
                CeUnmountDBVol(guid);
                mounted = false;
            }
            guid = CEGuid.Invalid;
        }

        /// <summary>
        /// Closes the volume.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }
}
