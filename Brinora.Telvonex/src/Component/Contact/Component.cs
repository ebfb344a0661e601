/*
 * Manages the contacts feature: a local contact list backed by the device's Outlook contact store
 * through LocalContactDataManager, a friend list supplied by MoChatComponent, a category menu, and
 * detail and editor views. The constructor opens the Outlook session and builds most views but
 * leaves the status INACCESSIBLE. Load must run next: it builds the four categories, creates the
 * friend list view, subscribes to MoChatComponent events, registers with the communicator and only
 * then sets NORMAL. Changes to either list go through handlers that update category counts, redraw
 * views and raise PreviewChanged. Contacts imported from chat block the calling thread until an
 * overwrite dialog answers, and a yes-to-all or no-to-all answer is kept until the batch ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

using InTheHand.WindowsMobile.PocketOutlook;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Component._Interfaces;
using Brinora.Telvonex.Component.Chat;
using Brinora.Telvonex.Component.MoChat;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Net;


namespace Brinora.Telvonex.Component.Contact
{
	
	public class Component: AbstractPacketProcessor, IComponent, IContactComponent, ICommunicatorStatusListener, IContactReqProcessor
	{
		/// <summary>
		/// Also returned through ChildLogger, so the packet-processing base class logs under this
		/// type.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(Component));
		
		private ComponentChangedHandler fPreviewChangedHandlers;
		/// <summary>
		/// Raised with this component whenever the status or a contact count changes. Synchronized
		/// accessors lock on the instance, so concurrent subscriptions do not lose handlers.
		/// </summary>
		public event ComponentChangedHandler PreviewChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { fPreviewChangedHandlers += value; }

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { fPreviewChangedHandlers -= value; }
		}

		private ContactListView fLocalContactListView;
		/// <summary>
		/// Created in Load, not in the constructor, so it is null until Load has run.
		/// </summary>
		private ContactListView fMoContactListView;
		private ContactDetailView fContactDetailView;
		private ContactCategoryListView fCategoryList;

		private LocalContactEditorView fLocalContactEditorView;
		private LocalContactDataManager fLocalContactManager;

		private ComponentStatus fStatus;

		/// <summary>
		/// Built in Load with four entries: 0 local contacts, 1 friends, 2 search, 3 personal info.
		/// OnLocalContactNumChanged and CommunicatorStatusChanged index into it directly, so they
		/// must not run before Load.
		/// </summary>
		private ContactCategory[] fCategories;

		private OutlookSession fOlSession;
		private ContactCollection fOlContactColl;

		/// <summary>
		/// Recreated on every PopulatePreview call; OpenViewForEntry matches entries by reference
		/// against the latest instances.
		/// </summary>
		private IComponentPreviewEntry fLocalPreviewEntry;
		private IComponentPreviewEntry fMoPreviewEntry;

	    /// <summary>
	    /// Lets OnAddOrUpdateContact wait for the overwrite dialog; the dialog's result handler
	    /// signals it.
	    /// </summary>
	    private AutoResetEvent m_pContactUpdatedSyncEvent = null;
        /// <summary>
        /// Holds the last overwrite answer. YESTOALL and NOTOALL skip the dialog for the rest of a
        /// batch, and the value returns to NONE after the batch's last contact.
        /// </summary>
        private SmartMsgBoxStyle m_iContactUpdateMsgBoxResult = SmartMsgBoxStyle.NONE;

	    /// <summary>
	    /// Created on first use in the non-signalled state; being auto-reset, each Set releases
	    /// exactly one WaitOne and then resets.
	    /// </summary>
	    AutoResetEvent ContactUpdatedSyncEvent
	    {
	        get
	        {
				if(m_pContactUpdatedSyncEvent == null)
					m_pContactUpdatedSyncEvent = new AutoResetEvent(false);				
	            return m_pContactUpdatedSyncEvent;
	        }
	    }
		public string Identifier
		{
			get { return "CONTACT";		}
		}

		public string DisplayName
		{
			get { return StringResources.INST.Get("CONTACT"); }
		}

		public Image Icon
		{
			get { return ImageResources.INST.Get("_ICON"); }
		}

		public bool CanOpen
		{
			get { return fStatus != ComponentStatus.INACCESSIBLE && fStatus != ComponentStatus.LOADING;	}
		}

		//IContactComponent Members
		public MoChatComponent MoChatComp
		{
			get { return MoChatComponent.INST;	}
		}

		public ContactCollection OlContacts
		{
			get { return fOlContactColl; }
		}

		public ICollection LocalContacts
		{
			get { return fLocalContactManager.Contacts; }
		}

		private bool HasMoChat
		{
			get { return true; }
		}

        Brinora.Telvonex.Component._Interfaces.IEmailComponent	fEmailComponent = null;

        internal  IEmailComponent EmailComponent
        {
			get { return fEmailComponent; }
        }
		/// <summary>
		/// Seeds the local count from the Outlook item count before any load, so ReloadContacts can
		/// decide whether to prompt. The status stays INACCESSIBLE until Load, which makes CanOpen
		/// false.
		/// </summary>
		public Component()
		{
			fOlSession = new OutlookSession();
			fOlContactColl = fOlSession.Contacts.Items;

			fLocalContactManager = new LocalContactDataManager(this);
			fLocalContactManager.NumofContact = fOlContactColl.Count;

			fCategoryList =  new ContactCategoryListView(this);
			fLocalContactListView = new ContactListView(this, this);

			fLocalContactListView.Input = fLocalContactManager.Contacts;

			fContactDetailView = new ContactDetailView(this);
			fLocalContactEditorView = new LocalContactEditorView(this);

			fStatus = ComponentStatus.INACCESSIBLE;

            m_iContactUpdateMsgBoxResult = SmartMsgBoxStyle.NONE;
        }




		private void OnShowContactDetail(ContactItem contact)
		{
			OpenContactDetailView(contact);
		}
		/// <summary>
		/// Called once per contact in an import batch, at position iCurrentPos of iTotal. A contact
		/// counts as existing when first name, last name and email all match. Existing contacts are
		/// updated only if the user agrees, and new ones are added without asking.
		/// </summary>
		private void OnAddOrUpdateContact(LocalContact contact, int iCurrentPos, int iTotal)
		{
            if (fLocalContactManager.HasContact(contact.FirstName, contact.LastName, contact.EmailAddress))
			{
                if (m_iContactUpdateMsgBoxResult == SmartMsgBoxStyle.YESTOALL)
                {                    
					fLocalContactManager.UpdateContactInBoth(contact);
                }
				else if(m_iContactUpdateMsgBoxResult == SmartMsgBoxStyle.NOTOALL)
				{
					// do nothing
				}
                else
                {
				    SmartMsgBox dlg = SmartMsgBox.ConfirmMultiple(StringResources.INST.Get("CONTACT")+" "+ contact.FirstName+" "+ contact.LastName+" "+StringResources.INST.Get("EXISTS")+" \r\n"+  StringResources.INST.Get("OVERRIDE"));
				    dlg.GotResult += new SmartMsgBoxEventHandler(OnConfirmOverrideContactMsgBoxGotResult);
				    dlg.Show();
                    // wait for msgbox input to feedback
                    ContactUpdatedSyncEvent.WaitOne();
                    if (m_iContactUpdateMsgBoxResult == SmartMsgBoxStyle.YES || m_iContactUpdateMsgBoxResult == SmartMsgBoxStyle.YESTOALL)
					    fLocalContactManager.UpdateContactInBoth(contact);
                }
			}
			else
				fLocalContactManager.AddContact(contact);

			// Runs only after the last contact of the batch. For example, with iTotal 3 the
			// positions are 0, 1 and 2, and position 2 clears the remembered answer and refreshes
			// the list once.
			if (iCurrentPos == iTotal - 1)
			{
                m_iContactUpdateMsgBoxResult = SmartMsgBoxStyle.NONE;
				OnLocalContactCollChanged();
			}
		}

        private void OnConfirmOverrideContactMsgBoxGotResult(SmartMsgBox msgBox)
        {
            m_iContactUpdateMsgBoxResult = msgBox.Result;
            ContactUpdatedSyncEvent.Set();
        }

		/// <summary>
		/// Local contacts are handled by this component and all others by MoChatComponent.
		/// </summary>
		internal IContactReqProcessor GetProcessor(ContactItem item)
		{
			if (item.IsLocal && HasMoChat)
				return this;
			return MoChatComp;
		}

		internal bool CanWriteEmail
		{
			get { return fEmailComponent!=null && fEmailComponent.CanComposeMail; }
		}

		/// <summary>
		/// Updates the category count, notifies preview listeners, then redraws the local list, so
		/// each listener sees the new count.
		/// </summary>
		private void OnLocalContactCollChanged()
		{
			OnLocalContactNumChanged();
			OnPreviewChanged();
			fLocalContactListView.Refresh();
		}

		private void OnMoChatContactUpdated(MoContact contact)
		{
			
			fMoContactListView.InvalidateWithViewPortPreserved();
		}

		private void OnMoChatContactImageUpdated(MoContact contact)
		{
			fContactDetailView.Refresh();
			
		}

		public void OpenCategoryListView()
		{
			fCategoryList.Show();
		}

		public void OpenContactDetailView(ContactItem contact)
		{
			fContactDetailView.Contact = contact;
			fContactDetailView.Show();
		}

		public void OpenLocalContactListView()
		{
			fLocalContactListView.Show();	
		}

		/// <summary>
		/// Switches all three local-contact views back without a sliding animation, closing the
		/// whole local navigation stack.
		/// </summary>
		public void HideLocalContactListView()
		{
			fContactDetailView.SwitchBack(SmartCanvasSlidingMode.NONE);
			fLocalContactListView.SwitchBack(SmartCanvasSlidingMode.NONE);
			fCategoryList.SwitchBack(SmartCanvasSlidingMode.NONE);
		}

		/// <summary>
		/// Only local contacts can be edited here; other contacts are silently ignored.
		/// </summary>
		public void OpenContactEditorView(ContactItem contact)
		{
			if (contact.IsLocal)
			{
				fLocalContactEditorView.Contact = (LocalContact) contact;
                fLocalContactEditorView.Title = StringResources.INST.Get("EDIT_CONTACT");
				fLocalContactEditorView.Show();
			}
		}

		public void OpenNewContactView()
		{
			LocalContact lc = new LocalContact();
			fLocalContactEditorView.Contact = lc;
            fLocalContactEditorView.Title = StringResources.INST.Get("NEW_CONTACT");
			fLocalContactEditorView.Show();
		}

		public void OpenMoChatContactListView()
		{
			if (fMoContactListView != null)
				fMoContactListView.Show();
		}

		public void OpenPersonInfoEditor()
		{
			if(HasMoChat)
			{
				MoChatComp.OpenPersonalInfoEditor();	
			}
		}

		public void OpenSearchFriendView()
		{
			if(HasMoChat)
			{
				MoChatComp.OpenSearchFriendView();	
			}
		}

		#region IContactComponent methods implementation
		/// <summary>
		/// Used by other components to pick a contact: the list view calls onSelectedCallback and
		/// returns to callbackCanvas with the given sliding mode.
		/// </summary>
		public void ShowLocalWithSelectCallback(
		    ContactSelectedHandler onSelectedCallback,
		    SmartCanvas callbackCanvas, SmartCanvasSlidingMode mode)
		{
			fLocalContactListView.ShowWithSelctedCallbackAndCaller(onSelectedCallback, callbackCanvas, mode);
		}
		
		public void ShowMoContactWithSelectCallback(
		    ContactSelectedHandler onSelectedCallback,
		    SmartCanvas callbackCanvas, SmartCanvasSlidingMode mode)
		{
			fMoContactListView.ShowWithSelctedCallbackAndCaller(onSelectedCallback, callbackCanvas, mode);
		}
		
		/// <summary>
		/// Non-local items are ignored. A local contact is updated if the manager already holds it
		/// and added otherwise, and then views and previews refresh.
		/// </summary>
		public void AddOrUpdateContact(ContactItem item)
		{
			if (item.IsLocal)
			{
				LocalContact lc = item as LocalContact;
				if (fLocalContactManager.HasContact(lc))
					fLocalContactManager.UpdateContact(lc);
				else
					fLocalContactManager.AddContact(lc);
				OnLocalContactCollChanged();
			}
		}

		/// <summary>
		/// Items that are not LocalContact are skipped. The refresh runs once after the loop, even
		/// when nothing was removed.
		/// </summary>
		public void RemoveContacts(ContactItem[] items)
		{
			for (int i = 0; i < items.Length; i++)
			{
				LocalContact lc = items[i] as LocalContact;
				if (lc != null)
				{
					fLocalContactManager.RemoveContact(lc);
				}
			}
			OnLocalContactCollChanged();
		}

		/// <summary>
		/// The limit is strict: 101 contacts show a confirmation first, while 100 load at once.
		/// </summary>
		public void ReloadContacts()
		{
			if (fLocalContactManager.NumofContact > 100)
			{
				SmartMsgBox dlg = SmartMsgBox.Confirm(StringResources.INST.Get("LOAD_CONTACTS_PROMPT"));
				dlg.GotResult += new SmartMsgBoxEventHandler(OnConfirmLoadDlgGotResult);
				dlg.Show();
			}
			else
			{
				LoadProc();
			}
		}
		
		/// <summary>
		/// Any answer other than YES cancels the load.
		/// </summary>
		private void OnConfirmLoadDlgGotResult(SmartMsgBox msgBox)
		{
			if (msgBox.Result == SmartMsgBoxStyle.YES)
			{
				LoadProc();
			}
		}

		/// <summary>
		/// Shows a progress dialog that reads progress from the manager. When called on the UI
		/// thread, messages are pumped and the screen repainted so the dialog is drawn before the
		/// synchronous Load occupies the thread.
		/// </summary>
		private void LoadProc()
		{
			SmartProgressMsgBox dlg = SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING"));
			dlg.ProgressProvider = fLocalContactManager.LoadProgress;
			dlg.Show();
			if (MoApp.INST.IsUIThread())
			{
				ApplicationEx.DoEvents();
				MoApp.INST.Renderer.Refresh();
			}


			fLocalContactManager.Load();

			OnLocalContactCollChanged();
			dlg.Close();
		}


		public ComponentStatus Status
		{
			get { return fStatus;	}
		}

		/// <summary>
		/// Adds nothing while INACCESSIBLE and only a loading entry while LOADING. Otherwise it
		/// adds a local-count entry once local contacts have loaded, plus a friend-count entry.
		/// </summary>
		public void PopulatePreview(ComponentPreviewEntryList entries)
		{
			if (fStatus == ComponentStatus.INACCESSIBLE)
			{
				return;
			}
			if (fStatus == ComponentStatus.LOADING)
			{
				entries.Add(SimpleInfoPreviewEntry.LOADING_ENTRY);
				return;
			}
			if (fLocalContactManager.Loaded)
			{
				fLocalPreviewEntry = new SimpleTextPreviewEntry(fLocalContactManager.NumofContact+" "+StringResources.INST.Get("LOCAL_CONTC"));
				entries.Add(fLocalPreviewEntry);
			}
			if (HasMoChat)
			{
				fMoPreviewEntry = new SimpleTextPreviewEntry(MoChatComp.MoChatContactColl.Count+" "+StringResources.INST.Get("MO_FRIEND"));
				entries.Add(fMoPreviewEntry);
			}
		}

		public void Load()
		{
			ChangeStatus(ComponentStatus.LOADING);

			// Is null when no component is registered as EMAIL or it does not implement
			// IEmailComponent; CanWriteEmail checks for this.
			fEmailComponent = MoApp.INST.ComponentManager.GetComponent("EMAIL") as IEmailComponent;

			fCategories = new ContactCategory[4];
			fCategories[0] = new ContactCategory(ContactCategoryType.LOCAL, ImageResources.INST.Get("LOCAL"), StringResources.INST.Get("contact"), StringResources.INST.Get("CONTACTS_EX"));
			fCategories[1] = new ContactCategory(ContactCategoryType.MOCONTACT, ImageResources.INST.Get("MOCHAT"), StringResources.INST.Get("Friends"), StringResources.INST.Get("FRIENDS_EX"));
			fCategories[2] = new ContactCategory(ContactCategoryType.SEARCH_FRIEND, ImageResources.INST.Get("SEARCH"), StringResources.INST.Get("SEARCH_FRIENDS"), "");
            fCategories[3] = new ContactCategory(ContactCategoryType.PERSONAL_INFO, ImageResources.INST.Get("HOME"), StringResources.INST.Get("PER_INFO"), "");

			// Needs fCategories, which is why it follows the array setup.
			OnLocalContactNumChanged();

			if (HasMoChat)
			{
				fMoContactListView = new ContactListView(this, MoChatComp, StringResources.INST.Get("FRIENDS"));
				fMoContactListView.Input = MoChatComp.MoChatContactColl;
				fMoContactListView.ContentProvider = new MoContactListViewContentProvider(); 
		
				// Sets the initial friend count before subscribing, because the event fires only
				// on later changes.
				OnMoContactCollChanged(MoChatComp);
			
				MoChatComp.ContactCollectionChanged += new MoChatEventHandler(OnMoContactCollChanged);
				MoChatComp.ContactUpdated += new MoChatContactEventHandler(OnMoChatContactUpdated);
				MoChatComp.ContactImageUpdated += new MoChatContactEventHandler(OnMoChatContactImageUpdated);
				MoChatComp.ShowContactDetailEvent += new MoChatShowContactDetailHandler(OnShowContactDetail);
				MoChatComp.AddOrUpdateContactEvent += new MoChatAddOrUpdateContactHandler(OnAddOrUpdateContact);
			}
			else
			{
				fMoContactListView = new ContactListView(this, this);
			}

            // The personal-info entry shows the user ID only if already online now;
            // CommunicatorStatusChanged fills it in on a later ONLINE.
            if (MoApp.INST.Communicator.IsOnline)
            {
                fCategories[3].Description = MoApp.INST.Setting.ShortUserID;
            }

			fCategoryList.Input = fCategories;
			fLocalContactListView.Refresh();

			// Registration comes after the views and categories exist, because status callbacks
			// use fCategories and fMoContactListView.
			MoApp.INST.Communicator.RegisterStatusListener(this);
			MoApp.INST.Communicator.RegisterProcessor(this);
		
			ChangeStatus(ComponentStatus.NORMAL);
		}

		/// <summary>
		/// Disposes the item collection before the session it came from. Failures are logged, not
		/// rethrown, so shutdown continues.
		/// </summary>
		public void Finalize()
		{
			try
			{
				fOlContactColl.Dispose();
				fOlSession.Dispose();
			}
			catch (Exception e)
			{
				if (Logger.IsErrorEnabled) Logger.Error("Disposing OutlookSession", e);
			}
		}

		public void OpenMainView()
		{
			if (fStatus == ComponentStatus.INACCESSIBLE || fStatus == ComponentStatus.LOADING)
				return;
			if (HasMoChat)
			{
				OpenCategoryListView();
			}
			else
			{
				OpenLocalContactListView();
			}
		}

		public void OpenViewForEntry(IComponentPreviewEntry entry)
		{
			if (fStatus == ComponentStatus.INACCESSIBLE || fStatus == ComponentStatus.LOADING)
				return;
			if (entry == fLocalPreviewEntry)
			{
				OpenLocalContactListView();
			}
			else if (entry == fMoPreviewEntry)
			{
				OpenMoChatContactListView();
			}
		}

		#endregion

		/// <summary>
		/// Setting the current status again does nothing, so listeners are notified only on real
		/// transitions.
		/// </summary>
		private void ChangeStatus(ComponentStatus status)
		{
			if (fStatus == status)
				return;
			fStatus = status;
			OnPreviewChanged();
		}

		private void OnPreviewChanged()
		{
			if (fPreviewChangedHandlers != null)
				fPreviewChangedHandlers(this);
		}

		private void OnLocalContactNumChanged()
		{
			// For example, 42 local contacts give the label "(42)".
			fCategories[0].AddInfo = new StringBuilder("(").Append(fLocalContactManager.NumofContact).Append(")").ToString();
			fCategoryList.Invalidate();
		}

		/// <summary>
		/// Unlike local changes, this also keeps the friend list's scroll position while redrawing.
		/// </summary>
		private void OnMoContactCollChanged(MoChatComponent component)
		{
			fCategories[1].AddInfo = new StringBuilder("(").Append(component.MoChatContactColl.Count).Append(")").ToString();
			fCategoryList.Invalidate();
			fMoContactListView.InvalidateWithViewPortPreserved();
			OnPreviewChanged();
		}
		#region IContactReqProcessor Members

		/// <summary>
		/// Starts contact selection from the category menu rather than a specific list, so either
		/// contact source can be chosen.
		/// </summary>
		public	void SelectContact(ContactSelectedHandler onSelectedCallback, SmartCanvas prevCanvas, SmartCanvasSlidingMode slidingMode)
		{
			fCategoryList.ShowWithOnSelectCallback(onSelectedCallback, prevCanvas, slidingMode);
		}
		
		public bool IsEmpty
		{
			get { return fLocalContactManager.Contacts.Count == 0;	}
		}

		public bool HasContact(string contactName, string emailAddr)
		{
			return fLocalContactManager.HasContact(contactName, emailAddr);
		}

		/// <summary>
		/// Splits the name into first and last name and opens the editor prefilled; nothing is
		/// added to the manager by this call.
		/// </summary>
		public	void AddContact(string contactName, string emailAddress)
		{
			string firstName, lastName;
			Utils.SplitName(contactName, out firstName, out lastName);
			OpenContactEditorView(new LocalContact(firstName, lastName, emailAddress));
		}
		#endregion
		
		private DesktopClientStatusChangedHandler fDesktopClientStatusChangedHandlers;
		public event DesktopClientStatusChangedHandler	DesktopClientStatusChanged 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { fDesktopClientStatusChangedHandlers += value;	}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { fDesktopClientStatusChangedHandlers -= value; }
		}

		private void OnDesktopStatusChanged(ContactOnlineStatus status)
		{
			// Only bit 0 decides online. For example, a status value of 3 gives true and 2 gives
			// false.
			bool bOnline = ((int)status & 1) != 0;
			if (fDesktopClientStatusChangedHandlers != null)
				fDesktopClientStatusChangedHandlers(bOnline);			
		}

		public override RouteInfo[] GetPacketsRouteInfo()
		{
			return Constants.PACKETS_ROUTE_INFO;
		}

		protected override ILog ChildLogger
		{
			get { return Logger; }
		}

		// [byte ContactOnlineStatus] pushed when the user's desktop client comes or goes
		protected override void DoProcessPacket(IPacket packet, string messageID)
		{
			OnDesktopStatusChanged((ContactOnlineStatus)packet.Payload[0]);
		}
		/// <summary>
		/// Returns the display name of the first local contact whose home, mobile or office number
		/// exactly equals contactNumber, skipping empty numbers. Returns an empty string if nothing
		/// matches or if an exception occurs, such as a null contactNumber being compared with a
		/// non-empty number.
		/// </summary>
		public string LookupName(string contactNumber)
		{
			try
			{
				foreach(LocalContact lc in fLocalContactManager.Contacts)
				{
					if(!AbstractStringResources.IsEmptyString(lc.HomeNumber) && contactNumber.Equals(lc.HomeNumber) ||
						!AbstractStringResources.IsEmptyString(lc.MobileNumber) && contactNumber.Equals(lc.MobileNumber) ||
						!AbstractStringResources.IsEmptyString(lc.OfficeNumber) && contactNumber.Equals(lc.OfficeNumber) )
					{
						return lc.DisplayName;
					}
				}
				return "";
			}
			catch (Exception e)
			{
				if (Logger.IsErrorEnabled) Logger.Error("LookupName", e);
				return "";
			}
		}

		/// <summary>
		/// On ONLINE the personal-info ID is rewritten and the menu refreshed only if it changed.
		/// On OFFLINE every friend is marked offline locally, because no presence updates arrive
		/// while disconnected. Other statuses are ignored.
		/// </summary>
		public void CommunicatorStatusChanged(ICommunicator communicator, CommunicatorStatus status)
		{
			switch(status)
			{
				case CommunicatorStatus.ONLINE:
					if (fCategories[3].Description != MoApp.INST.Setting.ShortUserID)
					{
						fCategories[3].Description = MoApp.INST.Setting.ShortUserID;
						fCategoryList.Refresh();
					}
					fMoContactListView.InvalidateWithViewPortPreserved();
					break;

				case CommunicatorStatus.OFFLINE:
					foreach (MoContact contact in MoChatComp.MoChatDataManager.Contacts)
						contact.Presence = ContactPresence.OFFLINE;
					fMoContactListView.InvalidateWithViewPortPreserved();
					break;
			}
		}

		void IContactReqProcessor.RequestChat(ContactItem item)
		{
			
		}
	}
}
