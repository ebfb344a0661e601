/*
 * Late-bound collection of recurrence exceptions: get_Count reports how many there are, and Item
 * fetches one by index and wraps the returned interface pointer as an IException.
 */
using System;
using System.Runtime.InteropServices;
using InTheHand;
using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsMobile.PocketOutlook;
using VarEnum = InTheHand.Runtime.InteropServices.VarEnum;

namespace InTheHand.PimStore
{
    internal class IExceptions : ComObject
    {
        public IExceptions()
        {
        }

        public void Item(int iIndex, out IException ppExcept)
        {
            // The out slot is a pinned handle holding a zero IntPtr. The call writes the interface
            // pointer into it, the pointer is read back through Target, and the handle is freed in
            // finally.
            GCHandle handle = GCHandle.Alloc(IntPtr.Zero, GCHandleType.Pinned);
            try
            {
                Invoke(28, new object[] { iIndex, handle });
                IntPtr exception = (IntPtr)handle.Target;
                ppExcept = (IException)Marshal2.GetTypedObjectForIUnknown(exception, typeof(IException));
            }
            finally
            {
                handle.Free();
            }
        }

        public void get_Count(out int pnCount)
        {
            pnCount = (int)PropertyGet(32, VarEnum.VT_I4);
        }
    }
}
