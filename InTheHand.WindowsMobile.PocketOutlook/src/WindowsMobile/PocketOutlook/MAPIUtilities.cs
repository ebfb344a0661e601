using System;
using System.IO;
using System.Text;
using InTheHand.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices.ComTypes;
using InTheHand.MAPI;
using Marshal = System.Runtime.InteropServices.Marshal;

namespace InTheHand.WindowsMobile.PocketOutlook {
	/// <summary>
	/// A utility class for interacting with MAPI.
	/// </summary>
	internal sealed class MAPIUtilities {
		private static int referenceCount = 0;
		private static MailStore msgStore;

		/// <summary>
		/// Private Constructor, this class is not creatable.
		/// </summary>
		private MAPIUtilities() {
		}

		internal static void IncrementStaticMailStoreRefCount() {
			ReferenceCount++;
		}

		internal static void DecrementStaticMailStoreRefCount() {
			ReferenceCount--;
		}


        private static Int32 ReferenceCount {
            get { return referenceCount; }
            set {
                referenceCount = value;
                if (referenceCount == 0 && msgStore != null) {
                    msgStore.Dispose();
                    msgStore = null;
                }
            }
        }

		/// <summary>
		/// Returns an existing instance of a MailStore or creates a new one.
		/// </summary>
		/// <remarks>
		///  We don't want to leave all these instance laying around but we don't know
		/// when they will go out of scope.  By doing this we can reuse the same MailStore
		/// wherever we need one.  We dispose of it when the reference count drops to zero.
		/// </remarks>
		internal static MailStore MessageStore {
			get {
				if (msgStore == null) {
					msgStore = new MailStore();
				}
				return msgStore;
			}
		}




		/// <summary>
		/// Retrieves a single property from a MAPI object.
		/// </summary>
		/// <param name="message">The message to retrieve the property from.</param>
		/// <param name="property">The property to retrieve.</param>
		/// <returns>The value of the property or null if the property does not exist.</returns>
		internal static object GetSingleProperty( IMAPIProp message, UInt32 property ) {
			IMAPIProp propObject = message;
			UInt32[] props = new UInt32[2];
			props[0] = 1;
			props[1] = property;
			UInt32 len;
			IntPtr ptrprops;
			propObject.GetProps( props, 0, out len, out ptrprops );

			if( len > 0 ) {
				PropertyValue val = PropertyValue.FromHGlobal( ptrprops );
				NativeMethods.MAPIFreeBuffer( ptrprops );
				if( val.Type == VarEnum.VT_ERROR )
					return null; // not present
				else return val.Value;
			}
			return null;
		}

		/// <summary>
		/// Retrieves the first row in a MAPI table.
		/// </summary>
		/// <param name="table">The table to get a row from.</param>
		/// <returns>An object array where each element represents one column (cell) of the row.</returns>
		internal static PropertyValue[] GetSingleRow( IMAPITable table ) {
			IntPtr ptr;
			try { table.QueryRows( 1, 0, out ptr ); } catch { return new PropertyValue[] { }; }
			if( ptr == IntPtr.Zero )
				return new PropertyValue[] { };
			int count = Marshal.ReadInt32( ptr, 0 );
			int valCount = Marshal.ReadInt32( ptr, 8 );
			IntPtr valPtrs = (IntPtr)Marshal.ReadInt32( ptr, 12 );
			PropertyValue[] retVal = new PropertyValue[valCount];
			for( int i = 0; i < valCount; i++ ) {
				retVal[i] = PropertyValue.FromHGlobal( (IntPtr)( valPtrs.ToInt32() + ( 16 * i ) ) );
			}
			NativeMethods.FreeProws( ptr );
			return retVal;
		}


		/// <summary>
		/// Sets a single property on a MAPI message.
		/// </summary>
		/// <param name="o">The message to be updated.</param>
		/// <param name="property">The ID of the property.</param>
		/// <param name="value">The new property value.</param>
		internal static void SetSingleProperty( IMAPIProp o, UInt32 property, object value ) {
			IntPtr mem = NativeMethods.AllocMapi( 16 );
			PropertyValue pv = new PropertyValue( property, value );
			try {
				pv.ToHGlobal( mem );
				o.SetProps( 1, mem, 0 );
			} finally {
				NativeMethods.MAPIFreeBuffer( mem );
			}
		}

		internal static string GetMessageBody( IMessage message ) {
			IntPtr ptr;
			message.OpenProperty( 0x1000001F, 0, 0, 0, out ptr );
			if( ptr != IntPtr.Zero ) {
				IStream str = (IStream)Marshal2.GetTypedObjectForIUnknown( ptr, typeof( IStream ) );
				ComStream bodyStream = new ComStream( str );
				StreamReader reader = new StreamReader( bodyStream, Encoding.Unicode );
				string body = reader.ReadToEnd();
				reader.Close();
				int i = body.IndexOf( '\0' );
				if( i != -1 )
					body = body.Substring( 0, i );
				return body;
			}
			return null;
		}

		internal static void SetMessageBody( IMessage message, string body ) {
			IntPtr ptr;
			message.OpenProperty( 0x1000001F, 0, 0, 1, out ptr );
			if( ptr != IntPtr.Zero ) {
				IStream str = (IStream)Marshal2.GetTypedObjectForIUnknown( ptr, typeof( IStream ) );
				ComStream bodyStream = new ComStream( str );
				byte[] bytes = Encoding.Unicode.GetBytes( body + "\0" );
				bodyStream.Write( bytes, 0, bytes.Length );
				bodyStream.Close();
			}
		}

		/// <summary>
		/// Evaluates the result code from an SMS send operation and throws and appropriate exception.
		/// </summary>
		/// <param name="errorCode">The error code to analyze.</param>
		internal static void ThrowCorrectSmsException( Int32 errorCode ) {
			String message = null;
			smsExceptionType exceptionType = smsExceptionType.plainSms;
			switch( (UInt32)errorCode ) {
				case 0x82B00000: {
						message = "The text content is too large to send.";
						exceptionType = smsExceptionType.plainSms;
						break;
					}
				case 0x82B00001: {
						message = "The data passed in to SmsSendMessage was invalid.";
						exceptionType = smsExceptionType.plainSms;
						break;
					}
				case 0x82B00003: {
						message = "The size of the provider-specific buffer passed in to SmsSendMessage was incorrect.";
						exceptionType = smsExceptionType.plainSms;
						break;
					}
				case 0x82B00004: {
						message = "The SMSC time stamp is currently unavailable.";
						exceptionType = smsExceptionType.serviceCenterException;
						break;
					}
				case 0x82B00006: {
						message = "The message could not be delievered because the destination equipment is out of service.";
						exceptionType = smsExceptionType.invalidSmsRecipient;
						break;
					}
				case 0x82B00007: {
						message = "The specified destination address is invalid.";
						exceptionType = smsExceptionType.invalidSmsRecipient;
						break;
					}
				case 0x82B00008: {
						message = "The operator blocked the message send attempt.";
						exceptionType = smsExceptionType.plainSms;
						break;
					}
				case 0x82B00009: {
						message = "Outgoing calls are blocked, so message sending was prevented.";
						exceptionType = smsExceptionType.plainSms;
						break;
					}
				case 0x82B0000A: {
						message = "There is no message service center subscription.";
						exceptionType = smsExceptionType.serviceCenterException;
						break;
					}
				case 0x82B0000B: {
						message = "The message service center is busy.";
						exceptionType = smsExceptionType.serviceCenterException;
						break;
					}
				case 0x82B0000C: {
						message = "The sender is not subscribed to the requested messaging service.";
						exceptionType = smsExceptionType.plainSms;
						break;
					}
				case 0x82B0000D: {
						message = "The address specified as the message destination is currently an unassigned phone number.";
						exceptionType = smsExceptionType.invalidSmsRecipient;
						break;
					}
				case 0x82B0000E: {
						message = "The SMSC address is unknown. Verify the SMSC address is configured and try again.";
						exceptionType = smsExceptionType.serviceCenterException;
						break;
					}
				case 0x82B0000F: {
						message = "The sender’s mobile device ID is not registered.";
						exceptionType = smsExceptionType.plainSms;
						break;
					}
				default: {
						message = "Error sending Sms Message.";
						exceptionType = smsExceptionType.plainSms;
						break;
					}
			}
			switch( exceptionType ) {
				case smsExceptionType.plainSms:
					throw new SmsException( errorCode, message );
				case smsExceptionType.invalidSmsRecipient:
					throw new InvalidSmsRecipientException( errorCode, message );
				case smsExceptionType.serviceCenterException:
					throw new ServiceCenterException( errorCode, message );
				default:
					if( errorCode != 0 )
						throw new SmsException( errorCode, message );
					break;
			}
		}

		internal enum smsExceptionType {
			plainSms = 0,
			invalidSmsRecipient = 1,
			serviceCenterException = 2,
		}
	}
}
