/*
 * Wraps the container calls on a native MAPI object. Each method pins a boxed zero pointer, passes
 * it to the inherited Invoke to receive the output, reads the output back, and frees the handle in
 * finally.
 */
using System;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.MAPI {
	internal class IMAPIContainer : IMAPIProp {
		public void GetContentsTable( UInt32 ulFlags, out IntPtr lppTable ) {
			GCHandle hndlppTable = GCHandle.Alloc( IntPtr.Zero, GCHandleType.Pinned );
			try {
				base.Invoke( 56, (int)ulFlags, hndlppTable );
				lppTable = (IntPtr)hndlppTable.Target;
			} finally {
				hndlppTable.Free();
			}
		}

		public void GetHierarchyTable( UInt32 ulFlags, out IMAPITable lppTable ) {
			GCHandle hndlppTable = GCHandle.Alloc( IntPtr.Zero, GCHandleType.Pinned );
			try {
				base.Invoke( 60, (int)ulFlags, hndlppTable );
				// Unlike GetContentsTable, this wraps the returned pointer as an IMAPITable rather
				// than handing it back raw.
				lppTable = (IMAPITable)Marshal2.GetTypedObjectForIUnknown( (IntPtr)hndlppTable.Target, typeof(IMAPITable) );
			} finally {
				hndlppTable.Free();
			}
		}
	}
}
