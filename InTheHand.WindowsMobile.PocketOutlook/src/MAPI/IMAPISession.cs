/*
 * Wraps session-level MAPI calls: listing and opening message stores, opening and comparing
 * entries by ID, and registering or removing change notifications. Entry ID byte arrays are pinned
 * so that native code sees a fixed address during the call. Each output is a pinned boxed value
 * whose Target is read after Invoke. Every handle is freed in finally, after the outputs have been
 * read.
 */
using System;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.MAPI {
	internal class IMAPISession : ComObject {

		public void GetMsgStoresTable( Int32 ulFlags, out IntPtr lppTable ) {
			GCHandle hndlppTable = GCHandle.Alloc( IntPtr.Zero, GCHandleType.Pinned );
			try {
				base.Invoke( 16, ulFlags, hndlppTable );
				lppTable = (IntPtr)hndlppTable.Target;
			} finally {
				hndlppTable.Free();
			}
		}

		public void OpenMsgStore( Int32 ulUIParam, Int32 cbEntryID, Byte[] lpEntryID, Int32 lpInterface, Int32 ulFlags, out IntPtr lppMDB ) {
			GCHandle hndlpEntryID = GCHandle.Alloc( lpEntryID, GCHandleType.Pinned );
			GCHandle hndlppMDB = GCHandle.Alloc( IntPtr.Zero, GCHandleType.Pinned );
			try {
				base.Invoke( 20, 0, cbEntryID, hndlpEntryID, 0, 0, hndlppMDB );
				lppMDB = (IntPtr)hndlppMDB.Target;
			} finally {
				hndlpEntryID.Free();
				hndlppMDB.Free();
			}
		}

		public void OpenEntry( Int32 cbEntryID, Byte[] lpEntryID,
			Int32 lpInterface, Int32 ulFlags, out Int32 lpulObjType, out IntPtr lppUnk ) {
			GCHandle hndlpEntryID = GCHandle.Alloc( lpEntryID, GCHandleType.Pinned );
			// The object type is boxed as int, matching the (Int32) cast used to read it back.
			GCHandle hndlpulObjType = GCHandle.Alloc( 0, GCHandleType.Pinned );
			GCHandle hndlppUnk = GCHandle.Alloc( IntPtr.Zero, GCHandleType.Pinned );
			try {
				base.Invoke( 36, cbEntryID, hndlpEntryID, 0,
					ulFlags, hndlpulObjType, hndlppUnk );
				// Both outputs are read inside try, before finally frees all three handles.
				lpulObjType = (Int32)hndlpulObjType.Target;
				lppUnk = (IntPtr)hndlppUnk.Target;
			} finally {
				hndlpEntryID.Free();
				hndlpulObjType.Free();
				hndlppUnk.Free();
			}
		}


		public void CompareEntryIDs( Int32 cbEntryID1, Byte[] lpEntryID1,
			Int32 cbEntryID2, Byte[] lpEntryID2, Int32 ulFlags, out Int32 lpulResult ) {
			GCHandle hndlpEntryID1 = GCHandle.Alloc( lpEntryID1, GCHandleType.Pinned );
			GCHandle hndlpEntryID2 = GCHandle.Alloc( lpEntryID2, GCHandleType.Pinned );
			// The result is boxed as int, so it must be unboxed with an Int32 cast.
			GCHandle hndlpulResult = GCHandle.Alloc( 0, GCHandleType.Pinned );
			try {
				base.Invoke( 40, cbEntryID1, hndlpEntryID1, cbEntryID2, hndlpEntryID2, 0,
					hndlpulResult );
				lpulResult = (Int32)hndlpulResult.Target;
			} finally {
				hndlpEntryID1.Free();
				hndlpEntryID2.Free();
				hndlpulResult.Free();
			}
		}


		public void Advise( Int32 cbEntryID, Byte[] lpEntryID, UInt32 ulEventMask,
			IntPtr lpAdviseSink, out Int32 FlpulConnection ) {
			// The connection number read back here is the value Unadvise takes.
			GCHandle hndlpulConnection = GCHandle.Alloc( 0, GCHandleType.Pinned );
			try {
				base.Invoke( 44, 0, 0, ulEventMask, lpAdviseSink, hndlpulConnection );
				FlpulConnection = (Int32)hndlpulConnection.Target;
			} finally {
				hndlpulConnection.Free();
			}
		}

		public void Unadvise( Int32 ulConnection ) {
			base.Invoke( 48, ulConnection );
		}

		public void Logoff( Int32 ulUIParam, Int32 ulFlags, Int32 ulReserved ) {
			// Forwards the three integers unchanged, so no handles are needed.
			base.Invoke( 68, ulUIParam, ulFlags, ulReserved );
		}
	}
}
