/*
 * Drives the Pocket Outlook application object through late-bound slot invocations. Logon and
 * Logoff bracket a session, and the other calls return folders, new items, items looked up by
 * object id, and time zones. A call that returns an interface passes a pinned GCHandle holding a
 * zero IntPtr as its output slot. The pointer is then read back from the handle and wrapped with
 * Marshal2.GetTypedObjectForIUnknown. The handle is freed in a finally block, so it is released
 * even when Invoke throws.
 */
using System;
using System.Runtime.InteropServices;
using InTheHand;
using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsMobile.PocketOutlook;


namespace InTheHand.PimStore
{
    /// <summary>
    /// Late-bound wrapper for the IPOutlookApp interface.
    /// </summary>
    internal class IPOutlookApp : ComObject
    {
        /// <summary>
        /// ReceiveFromInfrared treats this result as a normal end rather than an error.
        /// </summary>
        private const int E_ABORT = unchecked((int)0x80004004);

        public IPOutlookApp()
            : base(new Guid("05058F23-20BE-11d2-8F18-0000F87A4335"))
        {
        }

        public void Logon(IntPtr hWnd)
        {
            Invoke(28, new object[] { hWnd });
        }

        public void Logoff()
        {
            Invoke(32);
        }

        public void GetDefaultFolder(FolderType olFolder, out IFolder ppIFolder)
        {
            GCHandle handle = GCHandleHelper.Alloc(IntPtr.Zero);
            try
            {
                Invoke(40, new object[] { (int)olFolder, handle });
                ppIFolder = (IFolder)Marshal2.GetTypedObjectForIUnknown((IntPtr)handle.Target, typeof(IFolder));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// The COM call returns an untyped pointer, so the wrapper type is chosen from the
        /// requested olItem. Any item type other than Appointment, Contact or Task yields null.
        /// </summary>
        public void CreateItem(InTheHand.WindowsMobile.PocketOutlook.ItemType olItem, out object ppPOutlookItem)
        {
            GCHandle handle = GCHandleHelper.Alloc(IntPtr.Zero);
            try
            {
                Invoke(44, new object[] { (int)olItem, handle });
                IntPtr item = (IntPtr)handle.Target;
                switch (olItem)
                {
                    case InTheHand.WindowsMobile.PocketOutlook.ItemType.Appointment:
                        ppPOutlookItem = Marshal2.GetTypedObjectForIUnknown(item, typeof(IAppointment));
                        break;
                    case InTheHand.WindowsMobile.PocketOutlook.ItemType.Contact:
                        ppPOutlookItem = Marshal2.GetTypedObjectForIUnknown(item, typeof(IContact));
                        break;
                    case InTheHand.WindowsMobile.PocketOutlook.ItemType.Task:
                        ppPOutlookItem = Marshal2.GetTypedObjectForIUnknown(item, typeof(ITask));
                        break;
                    default:
                        ppPOutlookItem = null;
                        break;
                }
            }
            finally
            {
                handle.Free();
            }
        }

        public void GetItemFromOid(int oid, out object ppPOutlookItem)
        {
            GCHandle handle = GCHandleHelper.Alloc(IntPtr.Zero);
            try
            {
                Invoke(48, new object[] { oid, handle });
                IntPtr unknown = (IntPtr)handle.Target;
                IntPtr item = IntPtr.Zero;

                // The object's kind is not known in advance, so the pointer is probed with
                // QueryInterface for the appointment, contact and task interfaces in that order.
                // The first match is wrapped and the original pointer released. If none matches,
                // the pointer is released and null is returned.
                Guid appointmentId = new Guid("5B43F691-202C-11d2-8F18-0000F87A4335");
                Marshal2.QueryInterface(unknown, ref appointmentId, out item);
                if (item != IntPtr.Zero)
                {
                    ppPOutlookItem = (IAppointment)Marshal2.GetTypedObjectForIUnknown(item, typeof(IAppointment));
                    // The wrapped item holds its own reference obtained by QueryInterface, so the
                    // reference from the lookup is released here.
                    Marshal2.Release(unknown);
                    return;
                }

                Guid contactId = new Guid("7F804E40-2010-11d2-8F18-0000F87A4335");
                Marshal2.QueryInterface(unknown, ref contactId, out item);
                if (item != IntPtr.Zero)
                {
                    ppPOutlookItem = (IContact)Marshal2.GetTypedObjectForIUnknown(item, typeof(IContact));
                    Marshal2.Release(unknown);
                    return;
                }

                Guid taskId = new Guid("37C78CE0-202C-11d2-8F18-0000F87A4335");
                Marshal2.QueryInterface(unknown, ref taskId, out item);
                if (item != IntPtr.Zero)
                {
                    ppPOutlookItem = (ITask)Marshal2.GetTypedObjectForIUnknown(item, typeof(ITask));
                    Marshal2.Release(unknown);
                    return;
                }

                Marshal2.Release(unknown);
                ppPOutlookItem = null;
            }
            finally
            {
                handle.Free();
            }
        }

        public void ReceiveFromInfrared()
        {
            // InvokePreserveSig returns the HRESULT instead of throwing. That lets E_ABORT pass
            // silently, while any other result is handed to Marshal2.ThrowExceptionForHR.
            int hr = InvokePreserveSig(76);
            if (hr != E_ABORT)
            {
                Marshal2.ThrowExceptionForHR(hr);
            }
        }

        public void GetTimeZoneFromIndex(int cTimezone, out ITimeZone ppTz)
        {
            GCHandle handle = GCHandleHelper.Alloc(IntPtr.Zero);
            try
            {
                Invoke(84, new object[] { cTimezone, handle });
                IntPtr timeZone = (IntPtr)handle.Target;
                // A zero pointer means there is no time zone at this index, and null is returned
                // instead of a wrapper.
                if (timeZone != IntPtr.Zero)
                {
                    ppTz = (ITimeZone)Marshal2.GetTypedObjectForIUnknown(timeZone, typeof(ITimeZone));
                }
                else
                {
                    ppTz = null;
                }
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
