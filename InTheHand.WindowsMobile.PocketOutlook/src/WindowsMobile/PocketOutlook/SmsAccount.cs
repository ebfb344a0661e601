/*
 * Gives access to the SMS folders of a MAPI store. Each folder property reads a binary entry id
 * from the account's store by a fixed property tag, opens it through the session on
 * MAPIUtilities.MessageStore, wraps the pointer as IMAPIFolder and returns a new SmsMessageFolder;
 * nothing is cached, so each read opens the folder again. Send just forwards to the message.
 */
using System;

using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsCE;
using InTheHand.WindowsMobile.PocketOutlook;
using InTheHand.MAPI;

namespace InTheHand.WindowsMobile.PocketOutlook
{
	/// <summary>
	/// Represents the SMS message store and its folders
	/// </summary>
	public class SmsAccount : Account
	{
		#region constructors

		/// <summary>
		/// A MAPI SMS store
		/// </summary>
		internal SmsAccount(IMAPIProp store)
			: base(store)
		{ }
		#endregion

		public SmsMessageFolder Drafts
		{
			get
			{
				// The five folder properties differ only in this tag; if GetSingleProperty yields
				// null, folder.Length throws NullReferenceException.
				byte[] folder = (byte[])MAPIUtilities.GetSingleProperty(this.store, 0x81040102u);

				int type;
				IntPtr result;
				// The id's length and bytes go to OpenEntry with zeros for the two following
				// inputs, and the opened object's pointer comes back in result.
				MAPIUtilities.MessageStore.session.OpenEntry(folder.Length, folder, 0, 0, out type, out result);
				IMAPIFolder smsFolder = (IMAPIFolder)Marshal2.GetTypedObjectForIUnknown(result, typeof(IMAPIFolder));
				return new SmsMessageFolder(this, smsFolder);
			}
		}

		public SmsMessageFolder DeletedItems
		{
			get
			{
				byte[] folder = (byte[])MAPIUtilities.GetSingleProperty(this.store, 0x35E30102u);

				int type;
				IntPtr result;
				MAPIUtilities.MessageStore.session.OpenEntry(folder.Length, folder, 0, 0, out type, out result);
				IMAPIFolder smsFolder = (IMAPIFolder)Marshal2.GetTypedObjectForIUnknown(result, typeof(IMAPIFolder));
				return new SmsMessageFolder(this, smsFolder);
			}
		}

		public SmsMessageFolder Inbox
		{
			get
			{
				byte[] folder = (byte[])MAPIUtilities.GetSingleProperty(this.store, 0x81060102u);

				int type;
				IntPtr result;
				MAPIUtilities.MessageStore.session.OpenEntry(folder.Length, folder, 0, 0, out type, out result);
				IMAPIFolder smsFolder = (IMAPIFolder)Marshal2.GetTypedObjectForIUnknown(result, typeof(IMAPIFolder));
				return new SmsMessageFolder(this, smsFolder);
			}
		}

		public SmsMessageFolder Outbox
		{
			get
			{
				byte[] folder = (byte[])MAPIUtilities.GetSingleProperty(this.store, 0x35E20102u);

				int type;
				IntPtr result;
				MAPIUtilities.MessageStore.session.OpenEntry(folder.Length, folder, 0, 0, out type, out result);
				IMAPIFolder smsFolder = (IMAPIFolder)Marshal2.GetTypedObjectForIUnknown(result, typeof(IMAPIFolder));
				return new SmsMessageFolder(this, smsFolder);
			}
		}

		public SmsMessageFolder SentItems
		{
			get
			{
				byte[] folder = (byte[])MAPIUtilities.GetSingleProperty(this.store, 0x35E40102u);

				int type;
				IntPtr result;
				MAPIUtilities.MessageStore.session.OpenEntry(folder.Length, folder, 0, 0, out type, out result);
				IMAPIFolder smsFolder = (IMAPIFolder)Marshal2.GetTypedObjectForIUnknown(result, typeof(IMAPIFolder));
				return new SmsMessageFolder(this, smsFolder);
			}
		}

		#region Public Methods

		/// <summary>
		/// Sends a SMS message
		/// </summary>
		/// <param name="message">The message to send</param>
		public void Send(SmsMessage message)
		{
			// The account takes no part in sending; the message sends itself, so the outcome does
			// not depend on which account is called.
			message.Send();
		}

		#endregion
	}
}
