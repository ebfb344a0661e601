/*
 * Wraps a native MAPI message: attachment and recipient tables, opening, creating and deleting
 * attachments, editing recipients and submitting. Each output comes back through a pinned boxed
 * value read after the call, and CreateAttach fills two at once. Property access is inherited, and
 * MAPIUtilities uses it to read and write the body through OpenProperty.
 */
using System;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.MAPI {
	internal class IMessage : IMAPIProp {
		public void GetAttachmentTable( UInt32 ulFlags, out IntPtr lppTable ) {
			GCHandle hndlppTable = GCHandle.Alloc( IntPtr.Zero, GCHandleType.Pinned );
			try {
				base.Invoke( 56, ulFlags, hndlppTable );
				lppTable = (IntPtr)hndlppTable.Target;
			} finally {
				hndlppTable.Free();
			}
		}

		public void OpenAttach( Int32 ulAttachmentNum, IntPtr lpInterface, Int32 ulFlags, out IntPtr lppAttach ) {
			GCHandle hndlppAttach = GCHandle.Alloc( IntPtr.Zero, GCHandleType.Pinned );
			try {
				base.Invoke( 60, ulAttachmentNum, lpInterface, ulFlags, hndlppAttach );
				lppAttach = (IntPtr)hndlppAttach.Target;
			} finally {
				hndlppAttach.Free();
			}
		}

		public void CreateAttach( Int32 lpInterface, UInt32 ulFlags,
			out Int32 lpulAttachmentNum, out IntPtr lppAttach ) {
			GCHandle hndlpulAttachmentNum = GCHandle.Alloc( 0, GCHandleType.Pinned );
			GCHandle hndlppAttach = GCHandle.Alloc( IntPtr.Zero, GCHandleType.Pinned );
			try {
				base.Invoke( 64, lpInterface, ulFlags, hndlpulAttachmentNum, hndlppAttach );
				// The attachment number is boxed as int, and both outputs are read before the
				// handles are freed.
				lpulAttachmentNum = (Int32)hndlpulAttachmentNum.Target;
				lppAttach = (IntPtr)hndlppAttach.Target;
			} finally {
				hndlpulAttachmentNum.Free();
				hndlppAttach.Free();
			}
		}


		public void DeleteAttach( Int32 ulAttachmentNum, UInt32 ulUIParam,
			IntPtr lpProgress, UInt32 ulFlags ) {
			base.Invoke( 68, ulAttachmentNum, ulUIParam, lpProgress, ulFlags );
		}

		public Int32 GetRecipientTable( UInt32 ulFlags, out IntPtr lppTable ) {
			GCHandle hndlppTable = GCHandleHelper.Alloc( IntPtr.Zero );
			try {
				// InvokePreserveSig hands back the integer result, which this method returns. The
				// out pointer is read whatever that result is, so a caller should check the code
				// before using it.
				int result = base.InvokePreserveSig( 72, ulFlags, hndlppTable );
				lppTable = (IntPtr)hndlppTable.Target;
				return result;
			} finally {
				hndlppTable.Free();
			}
		}

		public void ModifyRecipients( UInt32 ulFlags, IntPtr lpMods ) {
			base.Invoke( 76, ulFlags, lpMods );
		}

		public void SubmitMessage( UInt32 flags ) {
			base.Invoke( 80, flags );
		}
	}
}
