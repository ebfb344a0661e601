using System;
using InTheHand.MAPI;
using InTheHand.PimStore;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// Represents an account stored in Pocket Outlook.
    /// </summary>
    public class Account : IDisposable
    {
        /// <summary>
        /// PropID for Store Name; PR_DISPLAY_NAME.
        /// </summary>
        private const uint PR_DISPLAY_NAME = 0x3001001F;

        internal IMAPIProp store = null;

        internal Account(IMAPIProp msgStore)
        {
            this.store = msgStore;
        }

        /// <summary>
        /// Gets the display name for the mobile device owner.
        /// </summary>
        public string Name
        {
            get
            {
                ThrowExceptionIfNotValid();

                return (string)MAPIUtilities.GetSingleProperty(store, PR_DISPLAY_NAME);
            }
        }

        /// <summary>
        /// Releases resources associated with the current account instance. This method is called by the public Dispose method or by the Finalize method.
        /// </summary>
        /// <param name="disposing">True: release all resources. False: Only release unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (store != null)
            {
                Marshal2.ReleaseComObject(store);
                store = null;
            }
        }

        /// <summary>
        /// Releases resources associated with the current account instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Account()
        {
            Dispose(false);
        }

        internal void ThrowExceptionIfNotValid()
        {
            if (store == null)
            {
                throw new NullReferenceException("This object is no longer valid, it has been deleted");
            }
        }
    }
}
