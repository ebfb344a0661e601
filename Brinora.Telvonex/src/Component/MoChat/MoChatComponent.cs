/*
 * Runs a chat feature's contact list, friend search, pictures and messages over the application's
 * packet communicator, reached through the single INST instance. The constructor builds settings,
 * account, both data managers and the search result view, and Load must then run to read stored
 * contacts, register with the communicator and, if already online, fetch new friends. Outgoing
 * actions build a MoChatPacket and pass it to SendPacket or SendRequest, the latter optionally
 * tied to a message box keyed by message ID. Replies come back through DoProcessPacket, which
 * decodes the payload and dispatches on Action to handlers that update fDataMgr or
 * fSearchResultDataMgr and raise the events. A handler that finds a request box for the message ID
 * shows progress and closes that box; otherwise it updates silently. The class also serves the
 * generic chat and contact screens, unwrapping their adapters to MoContact.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Brinora.Telvonex.Component.Chat;
using Brinora.Telvonex.Component.Contact;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.MoChat {
    public class MoChatComponent : AbstractPacketProcessor, ICommunicatorStatusListener , IChatRequestProcessor, IContactReqProcessor {
        /// <summary>
        /// Shared logger, handed to the base class through ChildLogger and used for packet errors
        /// here.
        /// </summary>
        private static ILog Logger = LogManager.GetLogger( typeof( MoChatComponent ) );
	    /// <summary>
	    /// Created during type initialization, so the constructor below has already run before any
	    /// code reads INST.
	    /// </summary>
	    private static readonly MoChatComponent gInstance = new MoChatComponent();

        private MoChatAccount fMoChatAccnt;
        /// <summary>
        /// Holds the user's own friend list; search hits go to fSearchResultDataMgr instead, so a
        /// search never adds entries to this list by itself.
        /// </summary>
        private MoChatDataManager fDataMgr;
        private SearchResultDataManager fSearchResultDataMgr;
        private MoChatSetting fSetting;

        /// <summary>
        /// The user's own contact: null until Load reads it from storage or a GET_MY_FRIEND reply
        /// supplies it. SendMessage and OnSendMsgRecved do nothing while it is null.
        /// </summary>
        private MoContact fMyContact;

        /// <summary>
        /// Set at the end of Load from the component manager; the "as" cast leaves it null if the
        /// component is missing or of another type.
        /// </summary>
        private IChatRequestProcessor fChatComponent;

        /// <summary>
        /// Event backing fields stay null while nothing is subscribed, which every raiser checks
        /// before invoking, except fAddOrUpdateContact in OnRetrieveContactList.
        /// </summary>
        private MoChatEventHandler fContactCollectionChanged;
        private MoChatContactEventHandler fContactUpdated;
        private MoChatContactEventHandler fContactImageUpdated;

        private MoChatMsgRecvedHandler fMsgRecved;
        private MoChatRequestedHanlder fChatRequested;
        private MoChatShowContactDetailHandler fShowContactDetail;
        private MoChatAddOrUpdateContactHandler fAddOrUpdateContact;
        
	    private PersonalInfoEditorView fInfoEditor; 
        private SearchFriendView fSearchFriendView;
        
        private SearchFriendsInfo fSearchFriendsInfo;
        private SearchResultView fSearchResultView;

        /// <summary>
        /// Signature of SearchResultView.ContactItemClicked, which the constructor wires to
        /// OpenContactDetailViewForMoComp.
        /// </summary>
        public delegate void ContactItemClickedHandler(ContactItem contact);

        public static MoChatComponent INST {
            get {
                return gInstance;
            }
        }

        /// <summary>
        /// Synchronized accessors lock this instance while adding or removing a handler; raising
        /// the event does not take that lock.
        /// </summary>
        public event MoChatEventHandler ContactCollectionChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.fContactCollectionChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.fContactCollectionChanged -= value;
            }
        }

        public event MoChatContactEventHandler ContactUpdated {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.fContactUpdated += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.fContactUpdated -= value;
            }
        }

        public event MoChatContactEventHandler ContactImageUpdated {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.fContactImageUpdated += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.fContactImageUpdated -= value;
            }
        }

        public event MoChatMsgRecvedHandler MsgRecved {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.fMsgRecved += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.fMsgRecved -= value;
            }
        }

        public event MoChatRequestedHanlder ChatRequested {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.fChatRequested += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.fChatRequested -= value;
            }
        }

        public event MoChatShowContactDetailHandler ShowContactDetailEvent {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.fShowContactDetail += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.fShowContactDetail -= value;
            }
        }

        public event MoChatAddOrUpdateContactHandler AddOrUpdateContactEvent {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.fAddOrUpdateContact += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.fAddOrUpdateContact -= value;
            }
        }

        public MoChatAccount MoChatAccnt {
            get { return fMoChatAccnt; }
        }

        /// <summary>
        /// Returns the data manager's own collection rather than a copy, so callers see later
        /// additions and removals.
        /// </summary>
        public ICollection MoChatContactColl {
            get { return fDataMgr.Contacts; }
        }

        public ICollection MoChatSearchResultColl {
            get { return fSearchResultDataMgr.Contacts; }
        }

        /// <summary>
        /// The setter persists the contact through StoreMyContact; the handlers below assign
        /// fMyContact directly, which does not store it.
        /// </summary>
        public MoContact MyContact {
            get { return fMyContact; }
            set { 
                fMyContact = value;
                fDataMgr.StoreMyContact(fMyContact);
            }
        }

        /// <summary>
        /// Created on first use and reused afterwards; the same holds for the two views and
        /// SearchFriendsInfo below.
        /// </summary>
        private PersonalInfoEditorView InfoEditor {
            get {
                if (fInfoEditor == null) {
                    fInfoEditor = new PersonalInfoEditorView(this);
                }
                return fInfoEditor;
            }
        }

        private SearchFriendView SearchFriendView {
            get {
                if (fSearchFriendView == null) {
                    fSearchFriendView = new SearchFriendView(this);
                }

                return fSearchFriendView;
            }
        }

        private SearchResultView SearchResultView {
            get {
                if (fSearchResultView == null) {
                    fSearchResultView = new SearchResultView(this);
                }

                return fSearchResultView;
            }
        }

        public MoChatDataManager MoChatDataManager {
            get { return fDataMgr;}
        }

        public SearchResultDataManager MoChatSearchResultDataManager {
            get { return fSearchResultDataMgr; }
        }

        /// <summary>
        /// Holds the paging state (total, offset, count) that OnSearchFriendsReceived fills from
        /// each search reply.
        /// </summary>
        public SearchFriendsInfo SearchFriendsInfo {
            get {
                if (fSearchFriendsInfo == null) {
                    fSearchFriendsInfo = new SearchFriendsInfo();
                }
                
                return fSearchFriendsInfo;
            }
        }

        public MoChatSetting Setting {
            get { return fSetting; }
        }

        /// <summary>
        /// fSearchResultDataMgr must exist before the view takes its Contacts as input. Reading
        /// SearchResultView here creates the view, so fSearchResultView is never null afterwards,
        /// which OnSearchResultChanged relies on.
        /// </summary>
        public MoChatComponent() {
            fSetting = new MoChatSetting();
            
            fMoChatAccnt = new MoChatAccount();
            fDataMgr = new MoChatDataManager();
            fSearchResultDataMgr = new SearchResultDataManager();

            this.SearchResultView.Input = fSearchResultDataMgr.Contacts;
            this.SearchResultView.ContentProvider = new SearchResultListViewContentProvider(this);
            this.SearchResultView.ContactItemClicked += new ContactItemClickedHandler(OpenContactDetailViewForMoComp);
        }

        /// <summary>
        /// Contacts load before fMyContact is read from them, and the processor and status listener
        /// are registered so replies and status changes reach this instance.
        /// </summary>
        public void Load() {
            fDataMgr.Load();
            fMyContact = fDataMgr.MyContact;

            MoApp.INST.Communicator.RegisterProcessor(this);
            MoApp.INST.Communicator.RegisterStatusListener(this);

            // A status listener registered while already online gets no ONLINE change for that
            // state, so presence and the new-friends request are handled here once.
            if (MoApp.INST.Communicator.IsOnline) {
                fMoChatAccnt.Presence = ContactPresence.ONLINE;
                RequestGetNewFriends(); //auto get new friend after telvonex account
            }

            fChatComponent = MoApp.INST.ComponentManager.GetComponent( "CHAT" ) as IChatRequestProcessor;
       }

        /// <summary>
        /// Only items wrapped by MoContact.ContactItemAdapter start a chat; other items, or no
        /// subscriber, do nothing.
        /// </summary>
        public void RequestChat(ContactItem item) {
            MoContact.ContactItemAdapter adapter = item as MoContact.ContactItemAdapter;
            if (this.fChatRequested != null && adapter != null) {
                fChatRequested(adapter.Adaptee);
            }
        }

        public MoContact GetContact(int uid){
            return fDataMgr.GetContact(uid);    
        }
        
        private void OnContactCollChanged() {
            if (this.fContactCollectionChanged != null) {
                this.fContactCollectionChanged(this);
            }
        }

        /// <summary>
        /// Uses the field directly, depending on the constructor having created the view.
        /// </summary>
        private void OnSearchResultChanged() {
            fSearchResultView.Refresh();
        }

        /// <summary>
        /// Public because it is the click handler the constructor attaches to the search result
        /// view.
        /// </summary>
        public void OpenContactDetailViewForMoComp(ContactItem contact) {
            if (this.fShowContactDetail != null) this.fShowContactDetail(contact);
        }


        private void OnContactUpdated(MoContact updated) {
            if (this.fContactUpdated != null) {
                this.fContactUpdated(updated);
            }
        }

        private void OnContactImageUpdated(MoContact updated) {
            if (this.fContactImageUpdated != null) {
                this.fContactImageUpdated(updated);
            }
        }

        public void OpenPersonalInfoEditor() {
            InfoEditor.Show();
        }

        /// <summary>
        /// Offline, the user gets the online-only dialog instead of the search view.
        /// </summary>
        public void OpenSearchFriendView () {
            if(MoApp.INST.Communicator.IsOnline)
                this.SearchFriendView.Show();
            else
                MoApp.INST.PopOnlineOnlyFeatureDlg();
        }

        public void OpenSearchResultView() {
            this.SearchResultView.Show();
        }
		//Packet Processing
        public override RouteInfo[] GetPacketsRouteInfo() {
            // The route table tells the base class which incoming packets belong to this
            // component.
            return Constants.PACKETS_ROUTE_INFO;        
        }

        protected override ILog ChildLogger {
            get { return Logger;}
        }

        /// <summary>
        /// Every exception from decoding or from a handler is caught and logged here, so one bad
        /// packet does not propagate to the communicator. The log text shows how far processing
        /// got: a null moPacket means FromByte failed.
        /// </summary>
        protected override void DoProcessPacket(IPacket packet, String messageID) {
            // Starts as null so the catch block can tell a decoding failure from a handler
            // failure.
            MoChatPacket moPacket = null; ;

            try {
                moPacket = MoChatPacket.FromByte(packet.Payload);

                switch (moPacket.Action) {
                    case Action.GET_MY_FRIEND     : this.OnGetMyFriendRecved(messageID, moPacket); break;
                    case Action.SEND_MSG          : this.OnSendMsgRecved     (messageID, moPacket); break;
                    case Action.DEL_FRIEND        : this.OnDelFriendRecved   (messageID, moPacket); break;
                    case Action.UPDATE_FRIEND     : this.OnUpdateFriendRecved(messageID, moPacket); break;
                    case Action.NEW_FRIEND_REQ    : this.OnNewFriendReqRecved(messageID, moPacket); break;
                    case Action.CHANGE_STATUS     : this.OnChangeStatusRecved(messageID, moPacket); break;
                    case Action.SEARCH            : this.OnSearchFriendsReceived(messageID, moPacket); break;
                    case Action.RETRIEVE_CONTACT_LIST                         : this.OnRetrieveContactList(messageID, moPacket); break;
                    case Action.GET_PICTURE       : this.OnGetPictureReceived(messageID, moPacket); break;
                    case Action.UPLOAD_PICTURE    : this.OnUploadPictureReceived(messageID, moPacket); break;
                    // These five actions are accepted and dropped without any processing.
                    case Action.GET_DETAIL        : break;
                    case Action.ADD_FRIEND        : break;
                    case Action.APPROVE_FRIEND    : break;
                    case Action.DEL_MSG_SESSION   : break;
                    case Action.CHANGE_UIR        : break;
                }
            } catch (Exception ex) {
                if (Logger.IsErrorEnabled) {
                    if (packet == null)
                        Logger.Error("Error while Processing MoChat packet, packet = null", ex);
                    else if (moPacket == null)
                        Logger.Error("Error while Processing MoChat packet", ex);
                    else
                        Logger.Error("Error while Processing MoChat packet, Action: " + moPacket.Action + " Content count: " + moPacket.Content.Count, ex);
                }
            }
        }

        /// <summary>
        /// The packet carries sender, receiver, message type and payload; with no own contact yet
        /// nothing is sent and no error is reported.
        /// </summary>
        public void SendMessage(MoContact receiver, ChatMsgType msgType, Object msg) {
            if (fMyContact != null) {
                SendPacket(new MoChatPacket(Action.SEND_MSG, fMyContact, receiver, msgType, msg));
            }
        }
        
        public void SendDelFriend(MoContact toDelete) {
            SendPacket(new MoChatPacket(Action.DEL_FRIEND, toDelete));
        }

        /// <summary>
        /// Version 0 asks for the whole list, and the message box makes the reply take the progress
        /// path in OnGetMyFriendRecved.
        /// </summary>
        public void RequestGetMyFriends(SmartMsgBox msgBox) {
            SendRequest(new MoChatPacket(Action.GET_MY_FRIEND, 0), msgBox);
        }

        /// <summary>
        /// Sends the stored contact version instead of 0 and has no message box, so the reply is
        /// applied silently.
        /// </summary>
        public void RequestGetNewFriends() {
            SendRequest(new MoChatPacket(Action.GET_MY_FRIEND, fSetting.CurContactVer));
        }

        public void RequestGetDetails(MoContact cntc) {
            SendRequest(new MoChatPacket(Action.GET_DETAIL, cntc));
        }

        /// <summary>
        /// Adds a placeholder contact built from the account name alone right after sending, before
        /// any reply, then shows the info box and raises ContactCollectionChanged.
        /// </summary>
        public void SendAddFriend(String accntName) {
            MoContact tempNew;

            SendPacket(new MoChatPacket(Action.ADD_FRIEND, accntName));
            
            tempNew = new MoContact(accntName);

            fDataMgr.AddContact(tempNew);

            SmartMsgBox.Info(StringResources.INST.Get("MOCNTC_ADD")).Show();

            OnContactCollChanged();
        }

        /// <summary>
        /// Same as the other overload but stores the given contact object itself.
        /// </summary>
        public void SendAddFriend(MoContact contact) {
            String accntName = contact.AccntName;

            SendPacket(new MoChatPacket(Action.ADD_FRIEND, accntName));
 
            fDataMgr.AddContact(contact);

            SmartMsgBox.Info(StringResources.INST.Get("MOCNTC_ADD")).Show();

            OnContactCollChanged();
        }

        public void SendApprvFriend(MoContact friendToAppr) {
            SendPacket(new MoChatPacket(Action.APPROVE_FRIEND, friendToAppr));
        }

        public void RequestGetPicture(MoContact friend, SmartMsgBox msgBox) {
            // Sends the contact with two short values of 240; the reply is handled by
            // OnGetPictureReceived.
            SendRequest(new MoChatPacket(Action.GET_PICTURE, friend, (short)240, (short)240), msgBox);
        }

        /// <summary>
        /// Uploads as MyContact; the status reply is handled by OnUploadPictureReceived.
        /// </summary>
        public void RequestUploadPicture(byte[] pictData, SmartMsgBox msgBox) {
            SendRequest(new MoChatPacket(Action.UPLOAD_PICTURE, MyContact, pictData), msgBox);
        }

        public void SendUpdateMyUIR(MoContact myUIR) {
            SendPacket(new MoChatPacket(Action.CHANGE_UIR, myUIR));
        }

        /// <summary>
        /// Offset and count select the page of results; each reply replaces or extends the result
        /// list in OnSearchFriendsReceived.
        /// </summary>
        public void SendSearchFriends(int iOffset, short shCount, SearchFriendsInfo searchInfo, SmartMsgBox msgBox) {
            SendRequest(new MoChatPacket(Action.SEARCH, iOffset, shCount, searchInfo), msgBox);
        }

        public void SendSaveContactList(ICollection contactList) {
            SendRequest(new MoChatPacket(Action.SAVE_CONTACT_LIST, contactList.Count, contactList));
            // The success box appears as soon as the request is sent, before any reply.
            SmartMsgBox.Info(StringResources.INST.Get("UPLOAD_CONTACT_SUCCEEDED")).Show();
        }

        public void SendRetrieveContactList(ICollection contactList, SmartMsgBox msgBox) {
            // The request carries only the action; the contacts come back in
            // OnRetrieveContactList.
            SendRequest(new MoChatPacket(Action.RETRIEVE_CONTACT_LIST), msgBox);
        }
        
        /// <summary>
        /// Content holds the sender uid at index 0, the message type at 2 and the payload at 3.
        /// Messages from uids not in the friend list, or arriving before the own contact is known,
        /// are dropped.
        /// </summary>
        private void OnSendMsgRecved(String msgID, MoChatPacket packet) {
            if (fMyContact != null) {
            	
                if (fDataMgr.HasContact((int)packet.Content[0])) {
                    if (this.fMsgRecved != null) {
                        this.fMsgRecved(fDataMgr.GetContact((int)packet.Content[0]), (ChatMsgType)packet.Content[2], packet.Content[3]);
                    }
                }
            }
        }

        private void OnDelFriendRecved(String msgID, MoChatPacket packet) {
            // Removal and the event happen only for a known uid, so a repeated delete notice
            // raises nothing.
            int uid = (int) packet.Content[0];

            if (fDataMgr.HasContact(uid)) {
                fDataMgr.RemoveContact(uid);
                OnContactCollChanged();
            }
        }

        /// <summary>
        /// A non-contact at index 0 is ignored; a valid one is stored and raises ContactUpdated
        /// rather than ContactCollectionChanged.
        /// </summary>
        private void OnUpdateFriendRecved(String msgID, MoChatPacket packet) {
            MoContact updated = packet.Content[0] as MoContact;
            
            if (updated != null) {
                fDataMgr.AddOrUpdateContact(updated);
                OnContactUpdated(updated);
            }
        }

        /// <summary>
        /// Raises ContactCollectionChanged because the incoming contact may be a new entry in the
        /// list.
        /// </summary>
        private void OnNewFriendReqRecved(String msgID, MoChatPacket packet) {
            MoContact newFriend = packet.Content[0] as MoContact;

            if (newFriend != null) {
                fDataMgr.AddOrUpdateContact(newFriend);
                OnContactCollChanged();
            }
        }

        private void OnChangeStatusRecved(String msgID, MoChatPacket packet) {
            // A status change arrives in the same layout as a friend update and is handled the
            // same way.
            this.OnUpdateFriendRecved(msgID, packet);
        }

        /// <summary>
        /// Applies a friend-list reply in four steps: advance the stored version, refresh the own
        /// contact, remove local contacts missing from the reply, then add or update the listed
        /// ones.
        /// </summary>
        private void OnGetMyFriendRecved(String msgID, MoChatPacket packet) {
            MoContact contactTemp = null;
            int contactVer = (int)packet.Content[0];

            if (packet.Content.Count < 2) { // the version, then me, then my friends
                return;
            }
            
            // The version only moves forward: stored 5 and reply 3 keeps 5; reply 7 stores 7.
            if (fSetting.CurContactVer< contactVer) {
                fSetting.CurContactVer = contactVer;
            }

            // The first reply supplies the own contact; later ones are merged only when they carry
            // details, so a bare entry does not overwrite known details.
            if (fMyContact == null) {
                fMyContact = (MoContact)packet.Content[1];
            } else {
                if (((MoContact)packet.Content[1]).HasDetails()) {
                    fMyContact.MergeChange((MoContact)packet.Content[1]);
                }
            }
            
            // Copies the whole content and drops the version and own contact, leaving only
            // friends; with exactly two entries the list stays empty.
            ArrayList newContacts = new ArrayList();

            if ( packet.Content.Count > 2 ){
	            newContacts.AddRange(packet.Content);
	            newContacts.RemoveRange(0, 2);
            }
            
            // Iterates over a copy because RemoveContact changes fDataMgr.Contacts during the
            // loop.
            ArrayList oldContacts = new ArrayList(fDataMgr.Contacts);
            
          //Remove Deteled Contact
            int oldContactInd = 0, newContactInd = 0;

            // Compares by UirID against every new entry. Example: local {A, B, C} and reply {B, D}
            // removes A and C; the loops below then update B and add D. A reply with no friends
            // removes every local contact.
            for (; oldContactInd < oldContacts.Count; ++oldContactInd) {
                contactTemp = (MoContact)oldContacts[oldContactInd];
                
                for (newContactInd = 0; newContactInd < newContacts.Count; ++newContactInd)
                    if (((MoContact)newContacts[newContactInd]).UirID == contactTemp.UirID)
                        break;

                if (newContactInd == newContacts.Count)//not found
                    fDataMgr.RemoveContact(contactTemp);
            }

			// With a request box, an empty reply shows the no-new-friend notice; otherwise a
			// cancellable progress box replaces the request box.
			if (HasRequestMsgBox(msgID)) {
	            if (newContacts.Count == 0) {
	                SmartMsgBox.Info(StringResources.INST.Get("NO_NEW_FRIEND")).Show();
	                GetRequestMsgBox(msgID).Close();
	            } else {
					SimpleProgressProvider progressProvider = new SimpleProgressProvider(newContacts.Count);

					SmartProgressMsgBox progressMsgBox = SmartProgressMsgBox.Progress(new StringBuilder(StringResources.INST.Get("LOADING")).Append(" ").Append(StringResources.INST.Get("CONTACTS")).ToString(), progressProvider, true);
					progressMsgBox.Show();
					GetRequestMsgBox(msgID).Close();
					
		            for (newContactInd = 0; newContactInd < newContacts.Count; ++newContactInd) {
		                // Cancelling stops at the current contact: removals above are kept, later
		                // contacts are not added, and the event below still fires.
		                if (progressMsgBox.Result == SmartMsgBoxStyle.CANCEL) {
							break;
		                }

		                // After storing, a contact that carries details is looked up again by
		                // account name and merged into the stored entry.
		                fDataMgr.AddOrUpdateContact((MoContact) newContacts[newContactInd]);

		                if (((MoContact) newContacts[newContactInd]).HasDetails()) {
		                    contactTemp = fDataMgr.GetContact(((MoContact) newContacts[newContactInd]).AccntName);
		                    if (contactTemp != null)
		                        contactTemp.MergeChange((MoContact) newContacts[newContactInd]);
		                }

		                progressProvider.IncreCurStep();
		            }
		            
		            progressMsgBox.Close();
	            }
        	} else {
                // Without a request box the same per-contact steps run with no progress display
                // and no way to cancel.
                for (newContactInd = 0; newContactInd < newContacts.Count; ++newContactInd) {
	                fDataMgr.AddOrUpdateContact((MoContact) newContacts[newContactInd]);
	
	                if (((MoContact) newContacts[newContactInd]).HasDetails()) {
	                    contactTemp = fDataMgr.GetContact(((MoContact) newContacts[newContactInd]).AccntName);
	                    if (contactTemp != null)
	                        contactTemp.MergeChange((MoContact) newContacts[newContactInd]);
	                }
	            }
        	}

            // Raised once after whichever path ran, including the empty and cancelled cases.
            OnContactCollChanged();
        }
        
        /// <summary>
        /// Content starts with total count, offset and current count; every later entry is a
        /// MoContact result.
        /// </summary>
        private void OnSearchFriendsReceived (String msgID, MoChatPacket packet) {
        	ArrayList searchResults = new ArrayList();
            searchResults.AddRange(packet.Content);
            
            this.SearchFriendsInfo.TotalCount = (int)searchResults[0];
            this.SearchFriendsInfo.CurrentOffset = (int)searchResults[1];
            this.SearchFriendsInfo.CurrentCount = (int)searchResults[2];

            // Offset 0 marks a new search and clears earlier results; other offsets append.
            // Example: 5 stored results and offset 0 clears them, offset 20 keeps them.
            if (fSearchResultDataMgr.Contacts.Count > 0 && this.SearchFriendsInfo.CurrentOffset == 0)
                fSearchResultDataMgr.RemoveAllContactsTemp(); 

			if (HasRequestMsgBox(msgID)) {
	            // Three or fewer entries means only the header arrived and there are no results.
	            if (searchResults.Count <= 3) {
	                SmartMsgBox.Info(StringResources.INST.Get("THERE_ARE_NO_RESULTS_FOUND")).Show();
	                GetRequestMsgBox(msgID).Close();
	            } else {
					// One progress step per result: 13 entries give 10 steps.
					SimpleProgressProvider progressProvider = new SimpleProgressProvider(searchResults.Count - 3);
					
					SmartProgressMsgBox progressMsgBox = SmartProgressMsgBox.Progress(new StringBuilder(StringResources.INST.Get("LOADING")).ToString(), progressProvider, true);
					progressMsgBox.Show();
					GetRequestMsgBox(msgID).Close();
					for (int i = 3; i < searchResults.Count; ++i) {
		                if (progressMsgBox.Result == SmartMsgBoxStyle.CANCEL) {
							break;
		                }

		                // A result already in the friend list is represented by the stored contact
		                // so it shows the known state; any other result is marked as awaiting
		                // approval.
		                if (fDataMgr.HasContact(((MoContact)searchResults[i]).AccntName))//update result from contacts
		                    fSearchResultDataMgr.AddContactTemp(fDataMgr.GetContact(((MoContact)searchResults[i]).AccntName));
		                else {
		                    ((MoContact)searchResults[i]).ApprStatus = ApproveStatus.TO_BE_APPROVED;
		                    fSearchResultDataMgr.AddContactTemp((MoContact)searchResults[i]);
		                }

		                progressProvider.IncreCurStep();
		            }
					progressMsgBox.Close();

		            // Refresh and display happen only on the request-box path; the silent path
		            // below adds raw results without substitution, approval marking or refresh.
		            OnSearchResultChanged();
		            
		            this.SearchResultView.Show();
	            }
	        } else {
	        	 for (int i = 3; i < searchResults.Count; ++i) {
		            fSearchResultDataMgr.AddContactTemp((MoContact)searchResults[i]);
	        	}
	        }
        }
        
        private void OnRetrieveContactList(String msgID, MoChatPacket packet) {
            // Replies with no request box are ignored. Content holds the count first, then
            // LocalContact entries.
            if (this.HasRequestMsgBox(msgID)) {
                this.GetRequestMsgBox(msgID).Close();
                
                int contactCount = (int)packet.Content[0];
                ArrayList contacts = new ArrayList();
                contacts.AddRange(packet.Content);
                // Dropping the count makes contacts[i] line up with the loop index.
                contacts.RemoveRange(0, 1);

                SimpleProgressProvider progressProvider = new SimpleProgressProvider(contactCount);

                SmartProgressMsgBox progressMsgBox = SmartProgressMsgBox.Progress(
                        new StringBuilder(StringResources.INST.Get("DOWNLOADING")).ToString(), progressProvider, true);
                progressMsgBox.Show();

                for (int i = 0; i < contactCount; ++i) {
                    // Each contact goes to the AddOrUpdateContactEvent handler with its index and
                    // the total, one progress step each.
                    this.fAddOrUpdateContact((LocalContact)contacts[i], i, contactCount);
                    progressProvider.IncreCurStep();
                }
                
                progressMsgBox.Close();
            }
        }

        /// <summary>
        /// Runs only for a reply with a request box. Content holds the uid and the image bytes; an
        /// empty array changes nothing. The friend list is searched first, then the search results.
        /// </summary>
        private void OnGetPictureReceived(String msgID, MoChatPacket packet) {
        	try {
	            if (this.HasRequestMsgBox(msgID)) {
	                this.GetRequestMsgBox(msgID).Close();
	                int uid = (int)packet.Content[0];

	                if (((byte[])packet.Content[1]).Length > 0) {
	                    MoContact requested = null;

	                    if (fDataMgr.HasContact(uid))
	                        requested =fDataMgr.GetContact(uid);
	                    else if (fSearchResultDataMgr.HasContact(uid))
	                        requested = fSearchResultDataMgr.GetContact(uid);

	                    if (requested != null) {
	                        MemoryStream stream = new MemoryStream((byte[])packet.Content[1]);
	                        // A failed image decode throws, is caught below and logged at debug
	                        // level, and no image event is raised.
	                        requested.Portrait = new Bitmap(stream);

	                        OnContactImageUpdated(requested);
	                    }
	                }
	            }
            } catch (Exception e) {
            	if (Logger.IsDebugEnabled)
            		Logger.Debug("OnGetPictureReceived " + e.ToString());
            }
        }
        
        private void OnUploadPictureReceived(String msgID, MoChatPacket packet) {
            // The request box is closed first whenever one exists, and the status is read either
            // way.
            if (this.HasRequestMsgBox(msgID)) {
                this.GetRequestMsgBox(msgID).Close();
            }

            byte status = (byte)packet.Content[0];

            // SUCCESS shows nothing; TOO_BIG and OTHER_ERROR show error boxes; any other value
            // shows nothing.
            switch ((UploadPictureStatus)status) {
                case UploadPictureStatus.SUCCESS: break;
                case UploadPictureStatus.TOO_BIG: SmartMsgBox.Error(StringResources.INST.Get("THE_PICTURE_IS_TOO_BIG")).Show(); break;
                case UploadPictureStatus.OTHER_ERROR: SmartMsgBox.Error(StringResources.INST.Get("UNKNOWN_ERROR")).Show(); break;
            }
        }



        /// <summary>
        /// Statuses other than OFFLINE and ONLINE leave presence unchanged; going online also
        /// requests new friends silently.
        /// </summary>
        public void CommunicatorStatusChanged(ICommunicator communicator, CommunicatorStatus status) {
            switch (status) {
                case CommunicatorStatus.OFFLINE: this.MoChatAccnt.Presence = ContactPresence.OFFLINE; break;
                case CommunicatorStatus.ONLINE : {
                    this.RequestGetNewFriends();
                    this.MoChatAccnt.Presence = ContactPresence.ONLINE;
                    break;
                }
            }
        }


        #region IChatRequestProcessor Members

        /// <summary>
        /// Sign-in, sign-out and the online or offline contact requests below are no-ops for this
        /// component.
        /// </summary>
        bool IChatRequestProcessor.NeedSignInOut {
            get { return false; }
        }

        void IChatRequestProcessor.OpenAccntEditorView(ChatAccount accnt) {
            return;
        }

        void IChatRequestProcessor.RequestGetOfflineContact(ChatAccount accntToGet) {
            return;
        }

        void IChatRequestProcessor.OpenAddContactEditorView(ChatAccount accntToAdd) {
            new AddMoFriendEditorView(this).Show();
        }

        /// <summary>
        /// Each MoContact adapter gets a delete packet and is removed locally at once; other
        /// contacts are skipped. The event fires once, even if nothing was removed.
        /// </summary>
        void IChatRequestProcessor.RequestDelContacts(ChatAccount accnt, ChatContact[] contactToDel) {
            for (int i = 0; i < contactToDel.Length; ++i) {
                MoContact.ChatContactAdapter adapter = contactToDel[i] as MoContact.ChatContactAdapter;
                if (adapter != null) {
                    this.SendDelFriend(adapter.Adaptee);
                    fDataMgr.RemoveContact(adapter.Adaptee);
                }
            }

            this.OnContactCollChanged();
        }

        void IChatRequestProcessor.RequestGetOnlineContact(ChatAccount account) {
            return;
        }

        void IChatRequestProcessor.RequestLogin(ChatAccount account) {
            return;
        }

        void IChatRequestProcessor.RequestLogout(ChatAccount account) {
            return;
        }

        void IChatRequestProcessor.SendChatMsg(ChatSession session, ChatMsgType msgType, Object content) {
            // Non-Mo sessions are ignored, and the call ends in SendMessage, which does nothing
            // before the own contact is known.
            MoContact.ChatContactAdapter adapter = session.Contact as MoContact.ChatContactAdapter;
            if (adapter != null) {
                this.SendMessage(adapter.Adaptee, msgType, content);
            }
        }

        void IChatRequestProcessor.ApproveContact(ChatContact contact) {
            MoContact.ChatContactAdapter adapter = contact as MoContact.ChatContactAdapter;
            if (adapter != null) {
                this.SendApprvFriend(adapter.Adaptee);
            }
        }

        bool IChatRequestProcessor.AllowRefreshContact {
            get { return true; }
        }

        void IChatRequestProcessor.RefreshContact(ChatAccount accnt) {
            // Asks for the full list with a progress box as request box, so the reply takes the
            // progress path.
            this.RequestGetMyFriends(SmartProgressMsgBox.Progress(StringResources.INST.Get("UPDATING")));
        }

        #endregion

        #region IContactReqProcessor Members

        /// <summary>
        /// Sends a delete for each Mo adapter and raises ContactCollectionChanged; this method
        /// itself does not touch fDataMgr.
        /// </summary>
        void IContactReqProcessor.RemoveContacts(ContactItem[] items) {
            for (int i = 0; i < items.Length; ++i) {
                MoContact.ContactItemAdapter adapter = items[i] as MoContact.ContactItemAdapter;
                if (adapter != null) {
                    this.SendDelFriend(adapter.Adaptee);
                }
            }

            this.OnContactCollChanged();
        }

        void IContactReqProcessor.OpenContactEditorView(ContactItem item) {
            // Mo contacts cannot be edited here; an error box is shown every time.
            SmartMsgBox.Error(StringResources.INST.Get("CANT_EDIT_MOCNTCT")).Show();
        }

        void IContactReqProcessor.OpenNewContactView() {
            new AddMoFriendEditorView(this).Show();
        }

        void IContactReqProcessor.ReloadContacts() {
            // Same full-list request with progress box as RefreshContact.
            this.RequestGetMyFriends(SmartProgressMsgBox.Progress(StringResources.INST.Get("UPDATING")));
        }

        void IContactReqProcessor.RequestChat(ContactItem item) {
            // Same behaviour as the public RequestChat, reached through the contact interface.
            MoContact.ContactItemAdapter adapter = item as MoContact.ContactItemAdapter;
            if (this.fChatRequested != null && adapter != null) {
                fChatRequested(adapter.Adaptee);
            }
        }
        #endregion
    }
}
