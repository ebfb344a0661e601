/*
 * Base wrapper for reading, writing and deleting properties on a native MAPI object, used by the
 * container, folder and message wrappers that derive from it. Outputs return through pinned boxed
 * values that are read after Invoke, and every handle is freed in finally.
 */
using System;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.MAPI {
	internal class IMAPIProp : ComObject {


        /// <summary>
        /// The tag array starts with its own count, so GetSingleProperty passes {1, tag}. The
        /// returned property array is native memory that the caller frees, as GetSingleProperty
        /// does with MAPIFreeBuffer.
        /// </summary>
        public void GetProps(UInt32[] lpPropTagArray, UInt32 ulFlags, out UInt32 lpcValues, out IntPtr lppPropArray) {
            GCHandle hnd1 = GCHandle.Alloc(lpPropTagArray, GCHandleType.Pinned);
            // The zero is boxed as UInt32 (0u) so that the (UInt32) unboxing cast below succeeds;
            // a boxed int would throw InvalidCastException.
            GCHandle hnd2 = GCHandle.Alloc(0u, GCHandleType.Pinned);
            GCHandle hnd3 = GCHandle.Alloc(IntPtr.Zero, GCHandleType.Pinned);
            try {
                base.Invoke(20, hnd1, ulFlags, hnd2, hnd3);
				lpcValues = (UInt32)hnd2.Target;
                lppPropArray = (IntPtr)hnd3.Target;
            } finally {
                hnd1.Free();
                hnd2.Free();
                hnd3.Free();
            }
        }

		public void SaveChanges( UInt32 ulFlags ) {
			base.Invoke( 16, ulFlags );
		}

		public void OpenProperty( UInt32 ulPropTag,
			UInt32 lpiid, UInt32 ulInterfaceOptions, UInt32 ulFlags, out IntPtr lppUnk ) {
			GCHandle hndlppUnk = GCHandle.Alloc( IntPtr.Zero, GCHandleType.Pinned );
			try {
				base.Invoke( 28, ulPropTag, lpiid, ulInterfaceOptions, ulFlags, hndlppUnk );
				lppUnk = (IntPtr)hndlppUnk.Target;
			} finally {
				hndlppUnk.Free();
			}
		}

		public void SetProps( UInt32 cValues, IntPtr lpPropArray, int lppProblems ) {
			base.Invoke( 32, cValues, lpPropArray, lppProblems );
		}

		public void DeleteProps( UInt32[] propids, int lppProblems ) {
			GCHandle propidhandle = GCHandleHelper.Alloc( propids );
			try {
				base.Invoke( 36, propidhandle, 0 );
			} finally {
				propidhandle.Free();
			}
		}
	}
}
