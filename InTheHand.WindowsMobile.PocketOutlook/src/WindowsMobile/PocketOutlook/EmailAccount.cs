using System;
using System.Collections;
using InTheHand.MAPI;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// An e-mail account: one message store of Pocket Outlook other than the SMS store.
    /// </summary>
    public class EmailAccount : Account
    {
        internal EmailAccount(IMAPIProp store)
            : base(store)
        {
        }
    }

    /// <summary>
    /// The e-mail accounts set up in Pocket Outlook.
    /// </summary>
    public class EmailAccountCollection : IEnumerable
    {
        internal ArrayList accounts = new ArrayList();

        internal EmailAccountCollection()
        {
        }

        /// <summary>
        /// Gets the number of accounts.
        /// </summary>
        public int Count
        {
            get { return accounts.Count; }
        }

        /// <summary>
        /// Gets the account at index.
        /// </summary>
        public EmailAccount this[int index]
        {
            get { return (EmailAccount)accounts[index]; }
        }

        /// <summary>
        /// Returns an enumerator over the accounts.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return accounts.GetEnumerator();
        }
    }
}
