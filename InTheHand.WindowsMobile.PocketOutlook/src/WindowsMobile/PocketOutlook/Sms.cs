/*
 * Sends SMS text through sms.dll: the constructor opens a handle, SendMessage builds address and
 * option buffers and passes them with the UTF-16 text, and Close releases the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace InTheHand.WindowsMobile.PocketOutlook
{
	internal class Sms
	{
		[DllImport("sms.dll")]
		static extern int SmsOpen(string ptsMessageProtocol, int dwMessageModes, ref IntPtr psmshHandle, ref IntPtr phMessageAvailableEvent);

		[DllImport("sms.dll")]
		static extern int SmsClose(IntPtr smshHandle);

		[DllImport("sms.dll")]
		static extern int SmsSendMessage(IntPtr smshHandle, byte[] psmsaSMSCAddress, byte[] psmsaDestinationAddress, byte[] pstValidityPeriod, byte[] pbData, int dwDataSize, byte[] pbProviderSpecificData, int dwProviderSpecificDataSize, int smsdeDataEncoding, int dwOptions, out int psmsmidMessageID);

		private IntPtr handle = IntPtr.Zero;
		private IntPtr eventHandle = IntPtr.Zero;

		public Sms()
		{
			// A non-zero result throws Win32Exception, so a constructed instance starts with the
			// handle SmsOpen filled in.
			int result = SmsOpen(@"Microsoft Text SMS Protocol", 2, ref handle, ref eventHandle);

			if (result != 0)
				throw new Win32Exception(result, "Error opening SMS");
		}

		public int SendMessage(string destination, string message, bool statusreport, out int messageId)
		{
			byte[] address = new byte[516];
			// The destination's UTF-16 bytes go in at offset 4 of the 516-byte buffer; 256
			// characters fill it exactly (4 + 512), and a longer destination makes CopyTo throw.
			System.Text.Encoding.Unicode.GetBytes(destination).CopyTo(address, 4);

			int size = 164;
      if (Utilities.IsMagneto)
        size = 688;

			byte[] options = new byte[size];
			BitConverter.GetBytes(1).CopyTo(options, 4);

			if (statusreport)
				BitConverter.GetBytes((Int32)2).CopyTo(options, 0); 

			// Data size is Length * 2, the UTF-16 byte count, so "hi" gives 4; a non-zero result
			// is returned to the caller, not thrown.
			int result = SmsSendMessage(handle, null, address, null, System.Text.Encoding.Unicode.GetBytes(message), message.Length * 2, options, size, 0, 0, out messageId);

			return result;
		}

		public void Close()
		{
			// The handle is cleared only after SmsClose succeeds, so a second Close does nothing.
			if (handle != IntPtr.Zero)
			{
				int result = SmsClose(handle);
				if (result != 0)
					throw new Win32Exception(result, "Error closing SMS");
				handle = IntPtr.Zero;
			}
		}
	}
}
