/*
 * Wraps one exception to a recurring appointment as a late-bound COM object. Each getter reads one
 * property slot with a fixed variant type. The values it exposes are the occurrence's original
 * date, a deleted flag and, when one exists, the replacement appointment.
 */
using System;
using InTheHand;
using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsMobile.PocketOutlook;

namespace InTheHand.PimStore
{
    internal class IException : ComObject
    {
        public IException()
        {
        }

        public void get_AppointmentItem(out IAppointment ppAppt)
        {
            IntPtr appointment = (IntPtr)PropertyGet(28, VarEnum.VT_DISPATCH);
            // a deleted occurrence has no appointment
            ppAppt = appointment == IntPtr.Zero ? null : (IAppointment)Marshal2.GetTypedObjectForIUnknown(appointment, typeof(IAppointment));
        }

        public void get_OriginalDate(out DateTime pdate)
        {
            pdate = (DateTime)PropertyGet(32, VarEnum.VT_DATE);
        }

        public void get_Deleted(out bool pfDeleted)
        {
            // The VT_BOOL value is unboxed straight to bool, with no conversion step.
            pfDeleted = (bool)PropertyGet(36, VarEnum.VT_BOOL);
        }
    }
}
