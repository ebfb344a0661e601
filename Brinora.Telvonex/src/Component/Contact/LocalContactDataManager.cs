/*
 * Keeps an in-memory list of LocalContact objects that mirrors the Pocket Outlook contacts reached
 * through the component's OlContacts collection. Load rebuilds the list from Outlook and reports
 * progress through a nested provider that reads the manager's own counters. Add, update and remove
 * write to Outlook first and then adjust the list and the stored count. Lookups scan the list
 * comparing strings without regard to case. Exceptions in these operations are logged and not
 * passed to the caller.
 */
using System;
using System.Collections;
using InTheHand.WindowsMobile.PocketOutlook;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Logging;
using System.Windows.Forms;
using Brinora.Telvonex.Component;

namespace Brinora.Telvonex.Component.Contact
{
    internal class LocalContactDataManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LocalContactDataManager));

        /// <summary>
        /// Has no counters of its own: TotalSteps reads NumofContact and CurStep reads the current
        /// list size, so each event lets a listener work out how much has loaded.
        /// </summary>
        public class LoadProgressProvider : ISmartProgressProvider
        {
            private LocalContactDataManager           fDataMgr;

            public LoadProgressProvider(LocalContactDataManager dataMgr)
            {
                fDataMgr = dataMgr;
            }

            public event SmartProgressEventHandler ProgressChanged;

            public int TotalSteps
            {
				// During Load, fNumOfContact is updated only after the loop. Until then this
				// reports the previous total, or whatever a caller set through NumofContact
				// beforehand.
				get { return fDataMgr.NumofContact; }
			}

			public int CurStep
			{
				get { return fDataMgr.Contacts.Count; }
			}
			
			internal void FiredStepChanged()
			{
				if (ProgressChanged != null)
				{
					ProgressChanged(this, SmartEventArgs.Empty);
				}
			}
       }

		private int 							fNumOfContact;
		private bool                  fLoaded;
		private ArrayList             fContacts;
		private LoadProgressProvider  fProgressProvider;
		private Component             fComponent;
		private int                   fFailedLoadCnt;

		public ICollection Contacts { get { return fContacts; } }
		
		public int NumofContact
        {
        	get { return fNumOfContact; }
        	set { fNumOfContact = value; }
        }

		public ISmartProgressProvider LoadProgress { get { return fProgressProvider; } }

		public bool Loaded { get { return fLoaded; } }

		internal LocalContactDataManager(Component component)
		{
			fNumOfContact = 0;
			fComponent = component;
			fLoaded   = false;
			fProgressProvider = new LoadProgressProvider(this);
			
			// ArrayList.Synchronized locks each individual list call. The initial capacity is 500
			// entries.
			fContacts = ArrayList.Synchronized(new ArrayList(500));
		}
		
		
		internal void Load()
		{
			try 
			{
				fContacts.Clear();
				// Fires once after clearing, so listeners see zero progress, and then once more
				// for each contact added.
				fProgressProvider.FiredStepChanged();
				for(int i = 0; i < fComponent.OlContacts.Count; i++)
				{
				LocalContact myContact = new LocalContact(fComponent.OlContacts[i]);					
					fContacts.Add(myContact);
				fProgressProvider.FiredStepChanged();					
			}
			// A complete pass resets the failure count, so a later failing Load gets its full
			// retries again.
			fFailedLoadCnt = 0;
			fNumOfContact = fContacts.Count;
			}
			catch (Exception e) 
			{
				if (Logger.IsErrorEnabled)
					Logger.Error("load contact", e);
				// Retries by calling Load recursively while fewer than five failures have been
				// counted, and each retry clears the list and starts over. Starting from zero, a
				// chain of failures stops after the fifth attempt. fLoaded becomes true either
				// way.
				fFailedLoadCnt++;
				if (fFailedLoadCnt < 5)
					Load();
			}
			fLoaded = true;
		}
		
		internal bool HasContact(string name, string emailAddr)
		{
			for(int i = 0; i < fContacts.Count; i++) 
			{
				ContactItem contact = (ContactItem)fContacts[i];
				// Returns true at the first stored contact whose e-mail address equals emailAddr,
				// ignoring case.
				if (contact.EmailAddress.ToLower().Equals(emailAddr.ToLower()))
				{
		            	return true;
				}
			}
			return false;
		}
		
		internal bool HasContact(LocalContact contact)
		{
			// ArrayList.Contains decides by LocalContact's Equals.
			return fContacts.Contains(contact);
		}
		
		internal bool HasContact(string sFirstname, string sLastname, string sEmailAddress)
		{
			for(int i = 0; i < fContacts.Count; i++) 
			{
				ContactItem contact = (ContactItem)fContacts[i];
				if (contact.LastName.ToLower().Equals(sLastname.ToLower()) && contact.FirstName.ToLower().Equals(sFirstname.ToLower()))
				{
	            	return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Finds stored contacts whose first and last names equal the given ones, ignoring case.
		/// For each match it gives the incoming object the stored Outlook ItemID, replaces the
		/// stored entry and writes the contact to Outlook. Exceptions are logged and end the loop.
		/// </summary>
		internal void UpdateContactInBoth(LocalContact contact)
		{	
			try
			{
				for (int i=0; i<fContacts.Count;i++)
				{			
					ContactItem  slContact = (ContactItem)fContacts[i];
					if (contact.LastName.ToLower().Equals(slContact.LastName.ToLower()) && contact.FirstName.ToLower().Equals(slContact.FirstName.ToLower()))
					{					
						int cIndex;
						cIndex = fContacts.IndexOf(slContact);
						if (cIndex >= 0 && cIndex < fContacts.Count)
						{   
							// Must happen before UpdateContact, because the ItemID selects which
							// Outlook item gets overwritten.
							contact.ItemID = ((LocalContact)(fContacts[cIndex])).ItemID;
							fContacts[cIndex] = contact;							
							UpdateContact(contact);
						}
					}
				}
			}
			catch(Exception ex)
			{
				if (Logger.IsErrorEnabled)
					Logger.Error("Error in MapItemID", ex);
			}
		}
		
		internal void AddContact(LocalContact contact)
		{
			try 
            {				
                // The ItemId is read back only after Update has saved the new item. The contact
                // joins the list only if all these steps succeed.
                InTheHand.WindowsMobile.PocketOutlook.Contact myContact = fComponent.OlContacts.AddNew();
                contact.ToOutlookContact(myContact);
                myContact.Update();
			    contact.ItemID = myContact.ItemId;				
                fContacts.Add(contact);
				fNumOfContact = fContacts.Count;
			}
			catch (Exception e)
			{
				if (Logger.IsErrorEnabled)
					Logger.Error("Add contact", e);
			}
		}
        
		internal void UpdateContact(LocalContact contact)
		{
			try 
			{
				// A contact without an ItemID has no Outlook item yet, so it is added instead of
				// updated.
				if(contact.ItemID != null)
				{
			        InTheHand.WindowsMobile.PocketOutlook.Contact myContact= new InTheHand.WindowsMobile.PocketOutlook.Contact(contact.ItemID);
                    contact.ToOutlookContact(myContact);
                    myContact.Update();
			        
			    }
			    else
			    {
			        AddContact(contact);
			    }
			}
			catch (Exception e)
			{
				if (Logger.IsErrorEnabled)
					Logger.Error("UpdateContact", e);
			}
		}
		
		internal void RemoveContact(LocalContact contact)
		{
			try
			{
				if(contact.ItemID != null)
				{
                    // Removes the Outlook item by ItemID first; a contact with no ItemID is
                    // removed from the list only. If the Outlook removal throws, the list and the
                    // count stay unchanged.
                    fComponent.OlContacts.Remove(new InTheHand.WindowsMobile.PocketOutlook.Contact(contact.ItemID));
                }
				fContacts.Remove(contact);
				fNumOfContact = fContacts.Count;
			}
			catch (Exception e)
			{
				if (Logger.IsErrorEnabled)
					Logger.Error("Remove contact", e);
			}
		}
	}
}
