using System;
using System.Collections;
using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsMobile;
using InTheHand.WindowsCE;
using InTheHand.PimStore;

namespace InTheHand.WindowsMobile.PocketOutlook
{

    /// <summary>
    /// Encapsulates the PocketOutlook Session that the user interacts with.
    /// </summary>
    /// <remarks>
    /// <para>Use this class to access the email accounts, categories and beaming functionality on the device.</para> 
    /// </remarks>
    /// <example>Everything starts with the <see cref="OutlookSession">OutlookSession</see> class. To use it all you do is new up an instance
    /// and you are set. At that point you can use the instance to browse items.
    /// <code>
    /// OutlookSession session = new OutlookSession();
    /// // Access the mail accounts folder and read the email accounts
    /// EmailAccountCollection mailAccountList = session.EmailAccounts;
    /// foreach (Account account in mailAccountList)
    /// {
    ///     // do something for each account
    /// }
    /// session.Dispose(); // Close the handle and clean up 
    /// </code>
    /// 
    /// <para>In addition to Item classes you can browse the list of Timezones available on the device with the following code:
    /// 
    /// <code>
    /// OutlookTimeZone tz = session.GetTimeZoneFromIndex(i);
    /// // display the tz
    /// </code></para> 
    /// </example>
    public class OutlookSession : IDisposable
    {
        /// <summary>
        /// Provides access to the <see cref="EmailAccountCollection">list of email accounts</see> registered in Pocket Outlook. 
        /// </summary>
        /// <value>
        /// Returns an <see cref="EmailAccountCollection">EmailAccountCollection</see> object which contains an 
        /// <see cref="EmailAccountCollection">EmailAccount</see> item for every account set up in Pocket Outlook.
        /// </value>
        public EmailAccountCollection EmailAccounts
        {
            get
            {
                return MAPIUtilities.MessageStore.EmailAccounts;
            }
        }
        /// <summary>
        /// Provides access to the Phone's SMS account if one is available.
        /// </summary>
        /// <value>
        /// If a Phone is available on the device and enabled then this will be a valid <a href="SmsAccount.html">SmsAccount</a> otherwise it will be <c>null</c>.
        /// </value>
        public SmsAccount SmsAccount
        {
            get { return MAPIUtilities.MessageStore.SmsAccount; }
        }

        private static WindowsCE.Database m_categories; //global instance to the categories db

        // this code is just to track our Refcount for the static stores, this allows MAPI to remain open and not cause
        // Apps to scale and consume memory.
        private bool disposed = false;
        public OutlookSession()
        {
            // make sure our StorePointers are kept open when we need them, by setting our 
            // static refCounts
            MAPIUtilities.IncrementStaticMailStoreRefCount();
            Utilities.IncrementStaticPoomStoreRefCount();
        }

        /// <summary>
        /// Returns a reference to the Appointments Folder held in the POOM items store.
        /// </summary>
        public AppointmentFolder Appointments
        {
            get { return Utilities.PoomStore.Appointments; }
        }
        /// <summary>
        /// Returns a reference to the contacts Folder held in the POOM item store.
        /// </summary>
        public ContactFolder Contacts
        {
            get { return Utilities.PoomStore.Contacts; }
        }
        /// <summary>
        /// Returns a reference to the Tasks Folder held in the POOM item store.
        /// </summary>
        public TaskFolder Tasks
        {
            get { return Utilities.PoomStore.Tasks; }
        }
        /// <summary>
        /// Return a reference to the Beam folder held in POOM.
        /// </summary>
        public BeamFolder Beam
        {
            get { return Utilities.PoomStore.Beam; }
        }

        /// <summary>
        /// Obtain a string[] of all categories on the device.
        /// </summary>
        public string[] Categories
        {
            get
            {
                if (!Utilities.IsMagneto)
                {
                    ArrayList array = new ArrayList();
                    if (m_categories == null)
                    {
                        if (Utilities.IsSmartphone())
                            return null;
                        m_categories = new InTheHand.WindowsCE.Database("\\Categories Database",
                            InTheHand.WindowsCE.CEGuid.System);
                    }

                    if (!m_categories.IsOpen)
                        m_categories.Open(false);
                    PropertyValue[] props = m_categories.ReadRecord(null);
                    while (props != null)
                    {
                        array.Add(props[0].Value.ToString());
                        props = m_categories.ReadRecord(null);
                    }
                    m_categories.Close();
                    array.Sort();
                    return (string[])array.ToArray(typeof(string));
                }
                else
                {
                    ArrayList array = new ArrayList();
                    InTheHand.WindowsCE.Volume pimVol = new InTheHand.WindowsCE.Volume();
                    pimVol.Open("pim.vol", true);

                    m_categories = new InTheHand.WindowsCE.Database("CategoryMainDB",
                        pimVol.Guid);
                    if (!m_categories.IsOpen)
                        m_categories.Open(true);
                    PropertyValue[] props = m_categories.ReadRecord(null);
                    while (props != null)
                    {
                        array.Add(props[1].Value.ToString());
                        props = m_categories.ReadRecord(null);
                    }
                    m_categories.Close();
                    m_categories.Dispose();
                    pimVol.Close();
                    pimVol.Dispose();
                    array.Sort();
                    return (string[])array.ToArray(typeof(string));
                }
            }
        }

        /// <summary>
        /// Gets an OutlookTimeZone by index.  Indexes are starting position for requesting timezone.
        /// </summary>
        public OutlookTimeZone GetTimeZoneFromIndex(int index)
        {
            ITimeZone tz = Utilities.PoomStore.GetTimeZoneFromIndex(index);
            if (tz != null)
            {
                return new OutlookTimeZone(tz, index);
            }
            return null;
        }

        /// <summary>
        /// Standard .NET Dispose that inverts the MAPI ReferenceCount and allows the MAPI code to release stores if necessary
        /// when not accessed by anyone else.
        /// </summary>
        /// <param name="disposing"></param>
        protected internal void Dispose(bool disposing)
        {
            if (disposing)
            {

                // Check to see if Dispose has already been called. 
                if (disposed == true)
                    return;

                disposed = true;
                MAPIUtilities.DecrementStaticMailStoreRefCount();
                Utilities.DecrementStaticPoomStoreRefCount();
            }
        }

        /// <summary>
        /// Implementation of the IDisposable pattern.
        /// </summary>
        public void Dispose()
        {
            // Call our protected Dispose
            // helps manage our global NetCF Pocket Outlook refcount for the Store Pointers.
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Finalization dispose method.
        /// </summary>
        ~OutlookSession()
        {
            Dispose(false);
        }
    }
}
