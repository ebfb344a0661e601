/*
 * Sends one text message through the phone's SMS service in three steps: SmsOpen with the text
 * protocol name in send mode, SmsSendMessage with a hand-built destination address, and SmsClose
 * in a finally block. A nonzero return from open or send becomes an Exception. The other constants
 * and enums mirror values of the native API.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Brinora.Telvonex.Native
{
	/// <summary>
	/// You need complete SMS_ADDRESS and SMS_PROVIDER_SPECIFIC_DATA structure from smsapi.h.
	/// Also, SMSDE_OPTIMAL, SMS_OPTION_DELIVERY_NONE and SMS_MSGTYPE_TEXT need to be 
	/// defined as these are usually #define'd. 
	/// 
	/// Note that if you use "unicode=true" to enable Unicode support (see C# 
	/// spec), you need to modify your DLLImport line:
	/// 
	///[DLLImport("sms.dll", EntryPoint="SmsOpen", CharSet=CharSet.Unicode)] 
	/// 
	/// </summary>
	public class SMS
	{
		static string SMS_MSGTYPE_TEXT = "Microsoft Text SMS Protocol";
		static long SMS_MODE_SEND     = 0x002;
		static long SMS_OPTION_DELIVERY_NONE    = 0x00000000;
		static long SMS_OPTION_DELIVERY_NO_RETRY    = 0x00000001;
		static long PS_MESSAGE_OPTION_NONE = 0x00000000;

		enum PROVIDER_SPECIFIC_MESSAGE_CLASS
		{
			PS_MESSAGE_CLASS0 = 0x00000000,
			PS_MESSAGE_CLASS1 = 0x00000001,
			PS_MESSAGE_CLASS2 = 0x00000002,
			PS_MESSAGE_CLASS3 = 0x00000003
		};

		enum PROVIDER_SPECIFIC_REPLACE_OPTION
		{
			PSRO_NONE            = 0x00000000,
			PSRO_REPLACE_TYPE1   = 0x00000001,
			PSRO_REPLACE_TYPE2   = 0x00000002,
			PSRO_REPLACE_TYPE3   = 0x00000003,
			PSRO_REPLACE_TYPE4   = 0x00000004,
			PSRO_REPLACE_TYPE5   = 0x00000005,
			PSRO_REPLACE_TYPE6   = 0x00000006,
			PSRO_REPLACE_TYPE7   = 0x00000007,
			PSRO_RETURN_CALL     =0x00000008,
			PSRO_DEPERSONALIZATION = 0x00000009
		};

		struct TEXT_PROVIDER_SPECIFIC_DATA 
		{
			public IntPtr dwMessageOptions; 
			public PROVIDER_SPECIFIC_MESSAGE_CLASS psMessageClass; 
			public PROVIDER_SPECIFIC_REPLACE_OPTION psReplaceOption;
		} ;

		enum SMS_DATA_ENCODING 
		{
			SMSDE_OPTIMAL = 0x00000000,
			SMSDE_GSM = 0x00000001,
			SMSDE_UCS2 = 0x00000002
		}

		[DllImport("sms.dll", EntryPoint="SmsOpen")]
		private static extern IntPtr SmsOpen(
			string ptsMessageProtocol,
			IntPtr dwMessageModes,
			ref IntPtr psmshHandle,
			IntPtr phMessageAvailableEvent);

		[DllImport("sms.dll", EntryPoint="SmsSendMessage")]
		private static extern IntPtr SmsSendMessage(
			IntPtr smshHandle,
			IntPtr psmsaSMSCAddress,
			IntPtr psmsaDestinationAddress ,
			IntPtr pstValidityPeriod,
			byte[] pbData,
			IntPtr dwDataSize,
			byte[] pbProviderSpecificData,
			IntPtr dwProviderSpecificDataSize,
			SMS_DATA_ENCODING smsdeDataEncoding,
			IntPtr dwOptions ,
			IntPtr psmsmidMessageID);

		[DllImport("sms.dll", EntryPoint="SmsClose")]
		private static extern IntPtr SmsClose(
			IntPtr smshHandle);


		/// <summary>
		/// SendMessage sends a single SMS
		/// </summary>
		/// <param name="sPhoneNumber">string indicating phone number to send 
		/// message to</param>
		/// <param name="sMessage">string text of message</param>
		public unsafe static void SendMessage(string sPhoneNumber, 
			string sMessage)
		{
					// Stays zero unless SmsOpen fills it in, which is how the finally block
					// decides whether to close.
					IntPtr hSMS = (IntPtr)0;

					try
					{
						// Open the SMS interface requesting the ability to send.
						if(IntPtr.Zero != SmsOpen(SMS_MSGTYPE_TEXT, (IntPtr)SMS_MODE_SEND, ref hSMS, IntPtr.Zero))
						{
							// A nonzero result from SmsOpen is taken as failure; the finally block
							// then closes hSMS only if it was set.
							throw new Exception("Could not open SMS.");
						}

						// Since the phone number is a Unicode string, allocate more than 
						// 40 bytes for it.
						byte[] bb = new byte[0x204];
	
						// Fix the byte array in memory to get a pinter,
						// this code cannot be used in managed way
						fixed(byte* pbb = bb)
						{
							// Get a pointer to the phone number string
							byte* temp = pbb;

							// Set to AddressType unknown
							Marshal.WriteInt32((IntPtr)(temp), 0);
							// The first four bytes hold the address type, written as 0, and the
							// phone number starts right after them.
							temp += 0x04;

							// The number is copied as UTF-16 bytes, two per character, so "12345"
							// fills offsets 4 to 13. The rest of the 0x204-byte buffer stays zero
							// from allocation, which ends the string.
							byte[] dd = Encoding.Unicode.GetBytes(sPhoneNumber);
							for(int i = 0;i < dd.Length;i++)
							{
								byte c = dd[i];
								Marshal.WriteByte((IntPtr)temp, c);
								temp += 1;
							}

							// zero out the provider specific data
							byte[] psd = new byte[0x0c];

							// Convert the message into a byte array of Unicode chars.
							byte[] bytearr = Encoding.Unicode.GetBytes(sMessage);
							// Size is counted in bytes, not characters: a two-letter message gives
							// 4.
							int size = bytearr.Length;

							// Send the SMS!
							if(IntPtr.Zero != SmsSendMessage(hSMS,
								IntPtr.Zero,
								(IntPtr)pbb,
								IntPtr.Zero,
								bytearr,
								(IntPtr)size,
								psd,
								(IntPtr)psd.Length,
								SMS_DATA_ENCODING.SMSDE_OPTIMAL,
								(IntPtr)SMS_OPTION_DELIVERY_NONE,
								IntPtr.Zero))
							{
								// The message is sent with no service-centre address, no validity
								// period, optimal encoding and no delivery options. The 12 zero
								// bytes of provider data match the zero members of the enums
								// above: no options, class 0 and PSRO_NONE.
								throw new Exception("SMS send failed.");
							}
						}
					}
					finally
					{
						// Close the SMS interface.
						if (hSMS!=IntPtr.Zero) SmsClose(hSMS);
					}
				}
	}
}
