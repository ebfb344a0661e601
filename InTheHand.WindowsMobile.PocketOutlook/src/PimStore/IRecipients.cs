/*
 * Late-bound recipient list: Add creates a recipient from a name, Item fetches one by index,
 * Remove deletes by index, and get_Count reports the size. Add and Item get interface pointers
 * back through a pinned GCHandle holding a zero IntPtr. The pointer is read via Target and wrapped
 * as IRecipient, and the handle is freed in finally even if Invoke throws.
 */
using System;
using System.Runtime.InteropServices;
using InTheHand;
using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsMobile.PocketOutlook;
using VarEnum = InTheHand.Runtime.InteropServices.VarEnum;

namespace InTheHand.PimStore
{
    /// <summary>
    /// Late-bound wrapper for the IRecipients interface.
    /// </summary>
    internal class IRecipients : ComObject
    {
        public IRecipients()
        {
        }

        /// <summary>
        /// The name string is passed as it is, and the new recipient comes back through the handle.
        /// </summary>
        public void Add(string pwszName, out IRecipient pRecip)
        {
            GCHandle handle = GCHandle.Alloc(IntPtr.Zero, GCHandleType.Pinned);
            try
            {
                Invoke(28, new object[] { pwszName, handle });
                IntPtr recipient = (IntPtr)handle.Target;
                pRecip = (IRecipient)Marshal2.GetTypedObjectForIUnknown(recipient, typeof(IRecipient));
            }
            finally
            {
                handle.Free();
            }
        }

        public void Item(int iIndex, out IRecipient pRecip)
        {
            GCHandle handle = GCHandle.Alloc(IntPtr.Zero, GCHandleType.Pinned);
            try
            {
                Invoke(32, new object[] { iIndex, handle });
                IntPtr recipient = (IntPtr)handle.Target;
                pRecip = (IRecipient)Marshal2.GetTypedObjectForIUnknown(recipient, typeof(IRecipient));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// The index is passed through unchanged, so its base is whatever the COM object uses.
        /// </summary>
        public void Remove(int iIndex)
        {
            Invoke(36, new object[] { iIndex });
        }

        public void get_Count(out int pnCount)
        {
            pnCount = (int)PropertyGet(40, VarEnum.VT_I4);
        }
    }
}
