using System;
using System.Runtime.InteropServices;
using InTheHand.MAPI;
using InTheHand.Runtime.InteropServices;

namespace InTheHand.WindowsMobile.PocketOutlook
{
    /// <summary>
    /// A Short Messaging Service message.
    /// </summary>
    public class SmsMessage : Message
    {
        internal SmsMessageFolder parentFolder;

        // cached local properties;
        private bool requestDeliveryReport = false;
        private string subject = "";
        private RecipientCollection toRecipients;

        #region Constructors

        public SmsMessage(ItemId id)
            : base(id)
        {
            Construct(id, false);
        }

        internal SmsMessage(ItemId id, bool deleteNativeMessage)
            : base(id)
        {
            Construct(id, deleteNativeMessage);
        }

        /// <summary>
        /// Default constructor. Creates a new SmsMessage.
        /// </summary>
        public SmsMessage()
        {
        }

        /// <summary>
        /// Creates a new SmsMessage for the specified phone number, with the specified message.
        /// </summary>
        /// <param name="recipientPhoneNumber">The phone number of the intended recipient.</param>
        /// <param name="message">The text of the message to send.</param>
        public SmsMessage(string recipientPhoneNumber, string message)
        {
            parentFolder = MAPIUtilities.MessageStore.SmsAccount.Drafts;

            To.Add(new Recipient("", recipientPhoneNumber));
            this.Body = message;
        }

        internal void Construct(ItemId id, bool deleteNativeMessage)
        {
            parentFolder = MAPIUtilities.MessageStore.SmsAccount.Drafts; // don't know how to get the actual one; doesn't matter too much

            // cache the basic addressing stuff
            OpenNativeMessage();
            CacheProperties();

            IntPtr rgData;
            uint cValues;
            message.GetProps(new uint[] { 0x02, 0x37001F, 0x1A001F }, 0, out cValues, out rgData);

            for (int i = 0; i < cValues; i++)
            {

                PropertyValue p = PropertyValue.FromHGlobal(new IntPtr(rgData.ToInt32() + (i * 16)));
                switch (p.ID)
                {
                    case (uint)0x37001F: // PR_SUBJECT
                        this.subject = (string)p.Value;
                        break;
                    case (uint)0x1A001F: // PR_MESSAGE_CLASS
                        string str = (string)p.Value;
                        this.requestDeliveryReport = (str.IndexOf("ReturnCall") != -1);
                        break;
                }
            }

            NativeMethods.MAPIFreeBuffer(rgData);

            this.toRecipients = new RecipientCollection(this, RecipientCollectionType.To);
            PopulateRecipients();

            if (deleteNativeMessage)
            {
                Delete();
            }
            CloseNativeMessage();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the cached Recipient's of the SmsMessage.
        /// </summary>
        public RecipientCollection To
        {
            get
            {
                if (toRecipients == null)
                {
                    toRecipients = new RecipientCollection(this, RecipientCollectionType.To);
                }
                return toRecipients;
            }
        }

        /// <summary>
        /// Gets or sets the text body of the message.
        /// </summary>
        public string Body
        {
            get { return subject; }
            set { subject = value; }
        }

        /// <summary>
        /// Gets or sets a boolean value stating whether a delivery report is requested.
        /// </summary>
        public bool RequestDeliveryReport
        {
            get { return requestDeliveryReport; }
            set { requestDeliveryReport = value; }
        }

        #endregion

        /// <summary>
        /// Sends the SmsMessage to the recipients.
        /// </summary>
        public void Send()
        {
            if (MAPIUtilities.MessageStore.SmsAccount == null)
            {
                throw new PocketOutlookException("Device does not have SMS capability");
            }

            if (To.Count > 0)
            {
                Sms smsService = new Sms();
                int MessageId;
                int hr;

                try
                {
                    foreach (Recipient R in To)
                    {
                        hr = smsService.SendMessage(R.Address, Body, requestDeliveryReport, out MessageId);
                        if (hr != 0)
                        {
                            MAPIUtilities.ThrowCorrectSmsException(hr);
                        }
                    }
                }
                finally
                {
                    smsService.Close();
                }
            }
        }

        private void PopulateRecipients()
        {
            IMAPITable recipTable = null;
            IntPtr ptr = IntPtr.Zero;
            try { message.GetRecipientTable(0, out ptr); }
            catch { } // ignore non-zero return value, the pointer will not be set in this case
            if (ptr != IntPtr.Zero)
            {
                recipTable = (IMAPITable)Marshal2.GetTypedObjectForIUnknown(ptr, typeof(IMAPITable));
            }
            
            if (recipTable != null)
            {
                bool finish = true;

                while (finish == true)
                {
                    PropertyValue[] pvArray = MAPIUtilities.GetSingleRow(recipTable);
                    if (pvArray.Length > 0)
                    {
                        string displayName = null;
                        string emailAddress = null;
                        for (int i = 0; i < pvArray.Length; i++)
                        {
                            switch ((MessageProperty)pvArray[i].ID)
                            {
                                case MessageProperty.DisplayName:
                                    displayName = pvArray[i].Value.ToString();
                                    break;
                                case MessageProperty.EmailAddress:
                                    emailAddress = pvArray[i].Value.ToString();
                                    break;
                            }
                        }

                        Recipient r = new Recipient(displayName, emailAddress);
                        this.To.Add(r);
                    }
                    else
                    {
                        finish = false;
                    }
                }

                Marshal2.ReleaseComObject(recipTable);
            }
        }

        internal override void SyncRecipients()
        {
            int count = this.To.Count;

            IntPtr pNativeRows = NativeMethods.AllocMapi((count * 76) + 4);

            Marshal.WriteInt32(pNativeRows, count);

            int i = 0;
            int hr = 0;
            IntPtr ptr;

            foreach (Recipient R in this.toRecipients)
            {
                ptr = R.ToHGlobal(pNativeRows, RecipientCollectionType.To, out hr, "SMS");
                Marshal.WriteInt32(pNativeRows, 8 + (12 * i), hr);
                Marshal.WriteInt32(pNativeRows, 12 + (12 * i), ptr.ToInt32());

                i++;
            }
            try
            {
                message.ModifyRecipients(0, pNativeRows); // no flag: the list replaces the stored recipients
            }
            finally
            {
                // the recipients' property arrays were allocated onto the list: one free releases all
                NativeMethods.MAPIFreeBuffer(pNativeRows);
            }
        }

        /// <summary>
        /// Used to synchronize cached properties to the underlying MAPI message. 
        /// Call this method to commit changes to an SmsMessage to disk.
        /// </summary>
        public void Update()
        {
            if (message == null)
            {
                if (ItemId == null)
                {
                    CreateNativeMessage(MAPIUtilities.MessageStore.SmsAccount.SentItems.folder);
                    MAPIUtilities.SetSingleProperty(message, 0x0E170003, 262144);
                }
                else
                {
                    OpenNativeMessage();
                }
            }

            SyncRecipients();

            string messageClass = "IPM.SMSText";
            if (requestDeliveryReport)
            {
                messageClass += ".ReturnCall";
            }

            MAPIUtilities.SetSingleProperty(message, 0x37001F, subject);
            MAPIUtilities.SetSingleProperty(message, 0x1A001F, messageClass);

            SavePropertiesToNativeObject();
            CloseNativeMessage();
        }

        /// <summary>
        /// Moves the SmsMessage to the specified folder.
        /// </summary>
        /// <param name="destination">The folder to move the SmsMessage to.</param>
        public void MoveTo(SmsMessageFolder destination)
        {
            base.MoveTo(destination);
        }

    }

}
