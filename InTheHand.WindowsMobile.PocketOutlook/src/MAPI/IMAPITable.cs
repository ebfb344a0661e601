/*
 * Wraps a native MAPI table: choosing columns, counting rows, moving and reporting the cursor, and
 * fetching rows. Each method forwards to the inherited Invoke and pins any array or boxed output
 * for the length of the call.
 */
using System;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.MAPI {
	internal class IMAPITable : ComObject {
		public void SetColumns( UInt32[] lpPropTagArray, UInt32 ulFlags ) {
			GCHandle propTagsHndl = GCHandle.Alloc( lpPropTagArray, GCHandleType.Pinned );
			try {
				base.Invoke( 28, propTagsHndl, 0 );
			} finally {
				propTagsHndl.Free();
			}
		}

		public void GetRowCount( Int32 ulFlags, out UInt32 lpulCount ) {
			GCHandle hndlpulCount = GCHandle.Alloc( 0u, GCHandleType.Pinned );
			try {
				base.Invoke( 36, ulFlags, hndlpulCount );
				lpulCount = (UInt32)hndlpulCount.Target;
			} finally {
				hndlpulCount.Free();
			}
		}

		public void SeekRow( Int32 bkOrigin, Int32 lRowCount, Int32 lplRowsSought ) {
			base.Invoke( 40, bkOrigin, lRowCount, lplRowsSought );
		}

		public void QueryPosition( out Int32 lpulRow, Int32 lpulNumerator, Int32 lpulDenominator ) {
			GCHandle hndlpulRow = GCHandle.Alloc( 0, GCHandleType.Pinned );
			try {
				base.Invoke( 48, hndlpulRow, 0, 0 );
				lpulRow = (Int32)hndlpulRow.Target;
			} finally {
				hndlpulRow.Free();
			}
		}

		public void QueryRows( Int32 lRowCount, UInt32 ulFlags, out IntPtr lppRows ) {
			GCHandle hndlppRows = GCHandle.Alloc( IntPtr.Zero, GCHandleType.Pinned );
			try {
				// GetSingleRow calls this with QueryRows(1, 0) and walks the result: row count at
				// offset 0, value count at 8 and the value pointer at 12, stepping 16 bytes per
				// value. It then frees the result with FreeProws, and returns an empty array for a
				// zero pointer.
				base.Invoke( 76, lRowCount, ulFlags, hndlppRows );
				lppRows = (IntPtr)hndlppRows.Target;
			} finally {
				hndlppRows.Free();
			}
		}
	}
}
