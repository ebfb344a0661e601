using System;
using InTheHand.MAPI;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// The MAPI session of the process and its message stores: the store named "SMS" becomes the
    /// <see cref="PocketOutlook.SmsAccount"/>, every other store an <see cref="EmailAccount"/>.
    /// </summary>
    internal class MailStore : IDisposable
    {
        private const uint PR_DISPLAY_NAME = 0x3001001F;
        private const uint PR_ENTRYID = 0x0FFF0102;
        private const string SmsStoreName = "SMS";

        internal IMAPISession session;
        private EmailAccountCollection emailAccounts = new EmailAccountCollection();
        private SmsAccount smsAccount;

        public MailStore()
        {
            int hr = NativeMethods.MAPIInitialize(IntPtr.Zero);
            Marshal2.ThrowExceptionForHR(hr);

            IntPtr ptr;
            hr = NativeMethods.MAPILogonEx(0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out ptr);
            Marshal2.ThrowExceptionForHR(hr);
            session = (IMAPISession)Marshal2.GetTypedObjectForIUnknown(ptr, typeof(IMAPISession));

            session.GetMsgStoresTable(0, out ptr);
            IMAPITable table = (IMAPITable)Marshal2.GetTypedObjectForIUnknown(ptr, typeof(IMAPITable));
            try
            {
                table.SetColumns(new uint[] { 2, PR_DISPLAY_NAME, PR_ENTRYID }, 0);
                PropertyValue[] row = MAPIUtilities.GetSingleRow(table);
                while (row.Length > 0)
                {
                    string name = null;
                    byte[] entryId = null;
                    foreach (PropertyValue p in row)
                    {
                        if (p.ID == PR_DISPLAY_NAME)
                            name = (string)p.Value;
                        else if (p.ID == PR_ENTRYID)
                            entryId = (byte[])p.Value;
                    }

                    IntPtr store;
                    session.OpenMsgStore(0, entryId.Length, entryId, 0, 0, out store);
                    IMAPIProp msgStore = (IMAPIProp)Marshal2.GetTypedObjectForIUnknown(store, typeof(IMAPIProp));
                    if (name == SmsStoreName)
                        smsAccount = new SmsAccount(msgStore);
                    else
                        emailAccounts.accounts.Add(new EmailAccount(msgStore));

                    row = MAPIUtilities.GetSingleRow(table);
                }
            }
            finally
            {
                Marshal2.ReleaseComObject(table);
            }
        }

        /// <summary>
        /// The e-mail accounts.
        /// </summary>
        public EmailAccountCollection EmailAccounts
        {
            get { return emailAccounts; }
        }

        /// <summary>
        /// The SMS account, or null when the device has no phone.
        /// </summary>
        public SmsAccount SmsAccount
        {
            get { return smsAccount; }
        }

        /// <summary>
        /// Releases the stores, logs off and ends MAPI.
        /// </summary>
        public void Dispose()
        {
            foreach (EmailAccount account in emailAccounts)
                account.Dispose();
            emailAccounts.accounts.Clear();
            if (smsAccount != null)
            {
                smsAccount.Dispose();
                smsAccount = null;
            }
            if (session != null)
            {
                session.Logoff(0, 0, 0);
                Marshal2.ReleaseComObject(session);
                session = null;
                NativeMethods.MAPIUninitialize();
            }
        }
    }
}
