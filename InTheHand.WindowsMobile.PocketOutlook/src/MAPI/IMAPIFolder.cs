/*
 * Adds folder operations to the container wrapper, each forwarding its arguments to the inherited
 * Invoke with a fixed method number. Byte buffers such as message lists and entry IDs are held by
 * a GCHandle while the call runs. The handle is released in finally, so it is freed even if Invoke
 * throws. Outputs come back through a boxed IntPtr whose Target is read after the call and before
 * the handle is freed.
 */
using System;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.MAPI {
	internal class IMAPIFolder : IMAPIContainer {

		public void CreateMessage( Int32 iid, UInt32 flags, out IntPtr lppMessage ) {
			GCHandle hndlpMessage = GCHandle.Alloc( IntPtr.Zero, GCHandleType.Pinned );
			try {
				base.Invoke( 76, iid, flags, hndlpMessage );
				// Target must be read before the finally block runs Free, because after that the
				// handle no longer refers to the box.
				lppMessage = (IntPtr)hndlpMessage.Target;
			} finally {
				hndlpMessage.Free();
			}
		}

		public void CopyMessages( Byte[] lpMsgList, Int32 lpInterface,
			IMAPIFolder lpDestFolder, UInt32 ulUIParam, Int32 lpProgress, UInt32 ulFlags ) {
			GCHandle hndlpMessage = GCHandleHelper.Alloc( lpMsgList );
			try {
				base.Invoke( 80, hndlpMessage, lpInterface, lpDestFolder.GetHashCode(), ulUIParam, lpProgress, ulFlags );
			} finally {
				hndlpMessage.Free();
			}
		}

		public void DeleteMessages( Byte[] lpMsgList, UInt32 ulUIParam,
			Int32 lpProgress, UInt32 ulFlags ) {
			GCHandle hndlpMessage = GCHandleHelper.Alloc( lpMsgList );
			try {
				base.Invoke( 84, hndlpMessage, ulUIParam, lpProgress, ulFlags );
			} finally {
				hndlpMessage.Free();
			}
		}

		public void CreateFolder( UInt32 ulFolderType, String lpszFolderName, Int32 lpszFolderComment,
			Int32 lpInterface, UInt32 ulFlags, out IMAPIFolder lppFolder ) {
			GCHandle hndlppFolder = GCHandleHelper.Alloc( IntPtr.Zero );
			try {
				base.Invoke( 88, ulFolderType, lpszFolderName, lpszFolderComment, lpInterface, ulFlags, hndlppFolder );
				// The folder stays null when the native call writes no pointer, so callers must
				// check for null.
				lppFolder = null;
				IntPtr ptr = (IntPtr)hndlppFolder.Target;
				if( ptr != IntPtr.Zero ) {
					lppFolder = (IMAPIFolder)Marshal2.GetTypedObjectForIUnknown( ptr, typeof( IMAPIFolder ) );
				}
			} finally {
				hndlppFolder.Free();
			}
		}

		public void CopyFolder( UInt32 cbEntryID, Byte[] lpEntryID, Int32 lpInterface,
			IMAPIFolder lpDestFolder, Int32 lpszNewFolderName, UInt32 ulUIParam,
			Int32 lpProgress, UInt32 ulFlags ) {
			GCHandle hndlppFolder = GCHandleHelper.Alloc( lpEntryID );
			try {
				base.Invoke( 92, cbEntryID, hndlppFolder, lpInterface, lpDestFolder.GetHashCode(),
					lpszNewFolderName, ulUIParam, lpProgress, ulFlags );
			} finally {
				hndlppFolder.Free();
			}
		}

		public void DeleteFolder( UInt32 cbEntryID, Byte[] lpEntryID, UInt32 ulUIParam,
			Int32 lpProgress, UInt32 ulFlags ) {
			GCHandle hndlpEntryID = GCHandleHelper.Alloc( lpEntryID );
			try {
				base.Invoke( 96, cbEntryID, hndlpEntryID, ulUIParam, lpProgress, ulFlags );
			} finally {
				hndlpEntryID.Free();
			}
		}

		public void EmptyFolder( UInt32 ulUIParam, Int32 lpProgress, UInt32 ulFlags ) {
			// No buffers or outputs are involved, so no handle is allocated.
			base.Invoke( 116, ulUIParam, lpProgress, ulFlags );
		}
	}
}
