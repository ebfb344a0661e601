/*
 * Runs the chat feature: it keeps chat accounts, contacts and open sessions, shows them in several
 * views, and feeds the host's preview list, status indicator and home-screen event. The
 * constructor builds the views and binds them to the data manager and session manager. Load must
 * run next: it sets the status to LOADING, registers with the communicator, renderer and MoChat
 * events, then sets NORMAL. Requests go out as ChatPackets, and replies come back through
 * DoProcessPacket to the matching On...Recved handler. MoChat accounts and contacts are handed to
 * MoChatComponent by GetProcessor, and every incoming message, from either source, ends in
 * OnNewMsgRecved.
 */
using System;
using System.Drawing;
using System.Reflection;

using Brinora.Telvonex.Component._Interfaces;
using Brinora.Telvonex.Component.MoChat;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.ScreenPlugin;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Chat
{
	public class Component : AbstractPacketProcessor, IComponent, ICommunicatorStatusListener, ISmartIndicatorProvider, IScreenPluginEventProvider, IChatRequestProcessor
	{
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Component));
        
       
		#region IComponent Members
		public event ComponentChangedHandler PreviewChanged;
        /// <summary>
        /// The email and files components are looked up by identifier in Load, so these return null
        /// before Load runs or when the host has no such component.
        /// </summary>
        internal IEmailComponent EmailComponent{get{return fEmailComponent;}}
        internal IFilesComponent FilesComponent{get{return fFilesComponent;}}
        private ChatAccntListView AccntListView{get{return fAccntListView;}}
        private ChatAccntEditorView AccntEditorView{get{return fAccntEditorView;}}
        private ChatContactListView ContactListView{get{return fCntcListView;}}
        public ChatVerificationCodeView ChatVerificationCodeView{get{return fChatVerCodeView;}}
        /// <summary>
        /// Built lazily on first use, unlike the other views made in the constructor. The null
        /// check makes sure the view is built once and its Shown handler is added only once.
        /// </summary>
        private AddChatContactEditorView AddChatContactEditorView
        {get
            {
                if(fAddChatContactEditorView == null)
                {
                    fAddChatContactEditorView = new AddChatContactEditorView(this);
                    fAddChatContactEditorView.Shown += OnViewShown;
                }
			    return fAddChatContactEditorView;}
        }
        /// <summary>
        /// Starts as INACCESSIBLE and is changed only through ChangeStatus. It drives CanOpen,
        /// PopulatePreview and ShowIndicator.
        /// </summary>
        private ComponentStatus fStatus;
        private ChatDataManager fDataManager;

        private ChatAccntListView fAccntListView;
        private ChatContactListView fCntcListView;
        private ChatVerificationCodeView fChatVerCodeView;
        private ChatSessionListView fSessionListView;
	    #endregion

        /// <summary>
        /// The widget shares fSessionMgr with the views, so sessions added or removed here show up
        /// there.
        /// </summary>
        internal ChatSessionWidget SessionViewer
        {
            get
            {
                return fSessionViewer;
            }
        }
        internal ChatSessionManager SessionMgr
        {
            get
            {
                return fSessionMgr;
            }
        }
        /// <summary>
        /// Same count that HasSession tests against zero.
        /// </summary>
        internal int NumOfSessions
        {
            get
            {
                return fSessionMgr.Count;
            }
        }

        private AddChatContactEditorView fAddChatContactEditorView;
        private ChatAccntEditorView fAccntEditorView;
        
        private ChatSessionManager fSessionMgr;
        private ChatSessionWidget fSessionViewer;
		/// <summary>
		/// PopulatePreview and OpenViewForEntry both compare entries to this one instance by
		/// reference, so it is created once and reused.
		/// </summary>
		private SimpleInfoPreviewEntry fShowAllEntry;
        private SimpleTextPreviewEntry fNoChatInProgress;

 
        private IEmailComponent fEmailComponent;
        private IFilesComponent fFilesComponent;
       
        /// <summary>
        /// Stays null when the embedded sound resource cannot be loaded. It is still passed to
        /// MoApp.INST.Notify on every incoming message.
        /// </summary>
        private SoundPlayer fNotifySound;

        /// <summary>
        /// True while the host's active component is this one. OnNewMsgRecved uses it to decide
        /// whether to raise ATTENTION and the indicator.
        /// </summary>
        private bool BeingUsed
        {
            get{return MoApp.INST.ComponentManager.AcitveComponent == this;}
        }
        private MoChatComponent MoChatComp
        {
            get
            {
                //get MoChat data from MoChat.
                return MoChatComponent.INST;
            }
        }

        /// <summary>
        /// Always true, so every MoChat branch in the constructor and in Load runs.
        /// </summary>
        private bool HasMoChat
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Creates the session manager before the widget and list view that read from it, then
        /// binds each list view's Input to the matching data or session collection. Every view's
        /// Shown event goes to OnViewShown, so showing any chat view makes this component active.
        /// The status stays INACCESSIBLE, which keeps CanOpen false until Load finishes.
        /// </summary>
        public Component()
		{
            fStatus = ComponentStatus.INACCESSIBLE;

            fDataManager = new ChatDataManager();

            fSessionMgr = new ChatSessionManager(this);

            fSessionViewer = new ChatSessionWidget(this, fSessionMgr);
            ChatSessionView.SmileySelectView.Shown += OnViewShown;


            fSessionListView = new ChatSessionListView(this);
            fSessionListView.Input = fSessionMgr.Sessions;
            fSessionListView.Shown += OnViewShown;

			fAccntListView = new ChatAccntListView(this);
            fAccntListView.Input = fDataManager.Accounts;
            fAccntListView.Shown += OnViewShown;

            fCntcListView = new ChatContactListView(this);
            fCntcListView.Input = fDataManager.Contacts;
            fCntcListView.Shown += OnViewShown;

		    fAccntEditorView = new ChatAccntEditorView(this);
            fAccntEditorView.Shown += OnViewShown;

            fChatVerCodeView = new ChatVerificationCodeView(this);
            fChatVerCodeView.Shown += OnViewShown;
            
            
            fShowAllEntry = new SimpleInfoPreviewEntry(StringResources.INST.Get("SHOW_ALL"));
            fNoChatInProgress = new SimpleTextPreviewEntry(StringResources.INST.Get("NO_CHAT_IN_PROGRESS"));
            // With MoChat present, the account and contact lists get MoChat content providers
            // built on MoChatComp's account and contact collection.
            if(HasMoChat)
            {
                fAccntListView.ContentProvider = new AccntListViewContentProvider(MoChatComp.MoChatAccnt);
                fCntcListView.ContentProvider = new ContactListViewContentProvider(MoChatComp.MoChatContactColl);
            }
            // A missing or unreadable sound resource only logs the error. The component still
            // builds, just without a sound player.
            try
            {
                fNotifySound = new SoundPlayer(Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(Resources).FullName + ".sound.chat.wav"));
            }
            catch (Exception e)            
            {
                if (Logger.IsErrorEnabled) Logger.Error("Error while loading notification sound", e);
            }
            MoApp.INST.ComponentManager.ActiveComponentChanged += OnCurComponentChanged;
        }

        /// <summary>
        /// The order matters. LOADING is set first so the preview shows the loading entry while
        /// stored data is read. The views are refreshed, then the processor and listeners are
        /// registered so replies and status changes are handled. NORMAL is set last, which makes
        /// CanOpen true.
        /// </summary>
        public void Load()
        {
            ChangeStatus(ComponentStatus.LOADING);
            fDataManager.Load();
            fAccntListView.Refresh();
            MoApp.INST.Communicator.RegisterProcessor(this);
            MoApp.INST.Communicator.RegisterStatusListener(this);
            MoApp.INST.Renderer.AddIndicatorProvider(this);
            if(HasMoChat)
            {
                MoChatComp.Load();
                MoChatComp.ContactCollectionChanged += OnMoChatContactCollChanged;
                MoChatComp.ContactUpdated += OnMoChatCompContactUpdated;
                MoChatComp.MsgRecved += OnMoChatCompMsgRecved;
                MoChatComp.ChatRequested += OnMoChatCompChatRequested;
            }
                
            if(MoApp.INST.ScreenPlugin != null) MoApp.INST.ScreenPlugin.AddEventProvider(this);
            // Both lookups are optional. Without a FILES component no upload-finished
            // notifications arrive.
            if(MoApp.INST.ComponentManager.HasComponent("EMAIL"))
            {
                fEmailComponent = MoApp.INST.ComponentManager.GetComponent("EMAIL") as IEmailComponent;
            }
            if(MoApp.INST.ComponentManager.HasComponent("FILES"))
            {
                fFilesComponent = MoApp.INST.ComponentManager.GetComponent("FILES") as IFilesComponent;
                fFilesComponent.UploadFinishedEvent += OnUploadFinished;

            }
            // When already online, the account list is fetched silently with no progress box. When
            // offline, CommunicatorStatusChanged fetches it once the link comes up and the list is
            // still empty.
            if (MoApp.INST.Communicator.IsOnline)
            {
                RequestGetMyAccnts(true);
            }
            ChangeStatus(ComponentStatus.NORMAL);
        }
		#region IComponent Members

        public Image Icon
        {
            get{return ImageResources.INST.Get("_ICON");}
        }

        
		public string Identifier
		{
			get{return "CHAT";}
		}

		public string DisplayName
		{
			get{return StringResources.INST.Get("CHAT");}
		}

        public ComponentStatus Status
        {
            get{return fStatus;}
        }

        public bool CanOpen
        {
            // Opening is refused only while INACCESSIBLE or LOADING. NORMAL and ATTENTION both
            // allow it.
            get{return fStatus != ComponentStatus.INACCESSIBLE && fStatus != ComponentStatus.LOADING;}
        }
        
        /// <summary>
        /// In NORMAL or ATTENTION the list gets either one "no chat" entry or the sessions followed
        /// by Show All. Sessions with unread messages come first. Both loops stop at MaxSize - 1 so
        /// the last slot is left for Show All. Example: MaxSize 5, an empty list and 6 sessions
        /// with 2 unread gives the 2 unread, then 2 read, then Show All, five entries in all. In
        /// any other status nothing is added.
        /// </summary>
        public void PopulatePreview(ComponentPreviewEntryList entries)
        {
            if (fStatus == ComponentStatus.LOADING)
            {
                entries.Add(SimpleInfoPreviewEntry.LOADING_ENTRY);
            }
            else if (fStatus == ComponentStatus.NORMAL || fStatus == ComponentStatus.ATTENTION)
            {
                if (fSessionMgr.Count == 0)
                {
                    entries.Add(fNoChatInProgress);
                }
                else
                {
                    int ii = 0;
                    while (entries.Count < entries.MaxSize - 1 && ii < fSessionMgr.Count)
                    {
                        if (fSessionMgr.SessionAt(ii).HasUnreadMsg) entries.Add(fSessionMgr.SessionAt(ii));
                        ii++;
                    }
                    ii = 0;
                    while (entries.Count < entries.MaxSize - 1 && ii < fSessionMgr.Count)
                    {
                        if (!fSessionMgr.SessionAt(ii).HasUnreadMsg) entries.Add(fSessionMgr.SessionAt(ii));
                        ii++;
                    }
                    //add special entry "Show All"
                    entries.Add(fShowAllEntry);
                }
            }
        }
        public void Finalize()
        {
        }

        public void OpenMainView()
        {
            OpenAccntListView();
        }

        /// <summary>
        /// Only two kinds of entry react: the Show All entry, matched by reference, and ChatSession
        /// entries. Anything else, such as the "no chat" entry, does nothing.
        /// </summary>
        public void OpenViewForEntry(IComponentPreviewEntry entry)
        {
            if (entry == fShowAllEntry)
            {
                //show all
                fSessionListView.Show();
            }
            else if (entry is ChatSession)
            {
                //open session window
                OpenSession((ChatSession)entry);
            }
        }

        #endregion


        /// <summary>
        /// Setting the same status again returns early, so PreviewChanged fires only when the
        /// status really changes.
        /// </summary>
        private void ChangeStatus(ComponentStatus status)
        {
            if (fStatus == status) return;
            fStatus = status;
            OnPreviewChanged();
        }

        private void OnPreviewChanged()
        {
            if (PreviewChanged != null) PreviewChanged(this);
        }
        #region Open Views
        public void OpenAccntListView()
        {
            AccntListView.Show();

        }
        public void OpenAccntEditorView(ChatAccount account)
        {
            AccntEditorView.AccntToEdit = account;
            AccntEditorView.Show();
        }

        public void OpenAccntEditorView()
        {
            OpenAccntEditorView(null);

        }

        /// <summary>
        /// Signs in on its own only when all of these hold: the account is offline, its contact
        /// list is empty, the communicator is online, and the account's processor asks for sign-in.
        /// So opening an account that has nothing to show starts a login instead of showing an
        /// empty list.
        /// </summary>
        public void OpenContactListView(ChatAccount account)
        {
            ContactListView.Account = account;
            ContactListView.Show();
            if (account.IsOffline && ContactListView.NumOfItems == 0 && MoApp.INST.Communicator.IsOnline && GetProcessor(account).NeedSignInOut)
            {
                RequestLogin(account);
            }
        }

        public void OpenAddContactEditorView(ChatAccount accntToAddTo)
        {
            AddChatContactEditorView.AccountToAddTo = accntToAddTo;
            AddChatContactEditorView.Show();
        }

        #endregion

        public bool HasSession
        {
            get {return fSessionMgr.Count > 0;}
        }

        /// <summary>
        /// The index wraps around to the end. With 3 sessions and the current one at index 0, (0 -
        /// 1 + 3) % 3 gives 2, the last session. The view slides in with BACK.
        /// </summary>
        public void OpenPrevSession(ChatSession cur)
        {
            int index = fSessionMgr.Sessions.IndexOf(cur);
            index = (index - 1 + fSessionMgr.Count) % fSessionMgr.Count;
            fSessionMgr.SessionAt(index).Activate();
            fSessionMgr.ChatViewAt(index).Show(SmartCanvasSlidingMode.BACK);
            // If a chat view sits directly under the newly shown one, it is popped so switching
            // sessions does not leave the old chat view beneath.
            if (MoApp.INST.Renderer.SecondTopCanvas is ChatSessionView) MoApp.INST.Renderer.PopSecondCanvas();
        }

        /// <summary>
        /// The index wraps around to the start. With 3 sessions and the current one at index 2, (2
        /// + 1 + 3) % 3 gives 0.
        /// </summary>
        public void OpenNextSession(ChatSession cur)
        {
            int index = fSessionMgr.Sessions.IndexOf(cur);
            index = (index + 1 + fSessionMgr.Count) % fSessionMgr.Count;
            fSessionMgr.SessionAt(index).Activate();
            fSessionMgr.ChatViewAt(index).Show();
            if (MoApp.INST.Renderer.SecondTopCanvas is ChatSessionView) MoApp.INST.Renderer.PopSecondCanvas();
        }
        /// <summary>
        /// Sets the slide direction from where the target sits relative to the active session:
        /// forward if it comes later or nothing is active, BACK if it comes earlier. If the target
        /// is already active, nothing is activated but the chat view underneath is still popped. An
        /// index at or past Count is ignored.
        /// </summary>
        public void OpenSessionAt(int idx)
        {
            if (idx < fSessionMgr.Sessions.Count)
            {
                if (ChatSession.ActiveSession == null || fSessionMgr.Sessions.IndexOf(ChatSession.ActiveSession) < idx)
                {
                    fSessionMgr.SessionAt(idx).Activate();
                    fSessionMgr.ChatViewAt(idx).Show();
                }
                else if (fSessionMgr.Sessions.IndexOf(ChatSession.ActiveSession) > idx)
                {
                    fSessionMgr.SessionAt(idx).Activate();
                    fSessionMgr.ChatViewAt(idx).Show(SmartCanvasSlidingMode.BACK);
                }
                if (MoApp.INST.Renderer.SecondTopCanvas is ChatSessionView) MoApp.INST.Renderer.PopSecondCanvas();
            }
        }

        /// <summary>
        /// A contact has at most one session. An existing one is reused and activated, otherwise a
        /// new one is created and registered through AddSession before it is shown.
        /// </summary>
        public void OpenSession(ChatAccount account, ChatContact contact)
        {
            if (fSessionMgr.HasSession(contact))
            {
                fSessionMgr.GetSession(contact).Activate();
                OpenSession(fSessionMgr.GetSession(contact));
            }
            else
            {
                ChatSession session = new ChatSession(account, contact);
                AddSession(session);
                OpenSession(session);
            }
        }

        /// <summary>
        /// Does nothing visible if the session manager has no chat view for this session, but the
        /// pop check still runs.
        /// </summary>
        public void OpenSession(ChatSession session)
        {
            if (fSessionMgr.GetChatView(session) != null) fSessionMgr.GetChatView(session).Show();
            if (MoApp.INST.Renderer.SecondTopCanvas is ChatSessionView) MoApp.INST.Renderer.PopSecondCanvas();
        }

        public void CloseAllSession()
        {
            fSessionMgr.RemoveAllSession();
            OnPreviewChanged();
        }

        /// <summary>
        /// Sessions not held by the manager are ignored and no preview change is raised.
        /// </summary>
        public void CloseSession(ChatSession session)
        {
            if (fSessionMgr.HasSession(session))
            {
                fSessionMgr.RemoveSession(session);

                OnPreviewChanged();
            }

        }

        /// <summary>
        /// One delegate is attached to all three session events, so a nick, status or entry change
        /// refreshes both the preview and the session list.
        /// </summary>
        private void AddSession(ChatSession session)
        {
            fSessionMgr.AddSession(session);
            ChatSessionEventHandler handler = OnSessionChanged;

            session.NickChanged += handler;
            session.StatusChanged += handler;
            session.ChatEntryChanged +=  handler;

            OnPreviewChanged();
        }
        internal void UpdateAccnt(ChatAccount accnt)
        {
            fDataManager.UpdateAccount(accnt);
            AccntListView.Refresh();
        }

        internal bool HasAccnt(ChatAccount accnt)
        {
            return fDataManager.HasAccount(accnt);
        }

        internal bool HasContact(ChatContact contact)
        {
            return fDataManager.HasContact(contact.Key);
        }
        internal void RemoveContactForAccnt(ChatAccount account)
        {
            fDataManager.RemoveContactForAccnt(account);
        }
        /// <summary>
        /// Setting an account OFFLINE also marks every contact owned by it, matched by
        /// OwnerAccntKey, as offline.
        /// </summary>
        public void ChangeAccountPresence(ChatAccount account, ContactPresence presence)
        {
            account.Presence = presence;
            fAccntListView.InvalidateWithViewPortPreserved();
            if (presence == ContactPresence.OFFLINE) SetContactOffline(account);
        }
        private void SetAccountOffline()
        {
            foreach (ChatAccount account in fDataManager.Accounts)
            {
                account.Presence = ContactPresence.OFFLINE;
            }
            fAccntListView.InvalidateWithViewPortPreserved();
        }
        /// <summary>
        /// Covers both the local contacts and the MoChat data manager's contacts. It is used when
        /// the whole communicator goes offline.
        /// </summary>
        private void SetContactOffline()
        {
            foreach (ChatContact contact in fDataManager.Contacts) 
            {
                contact.Presence = ContactPresence.OFFLINE;
            }
            foreach (MoContact contact in MoChatComp.MoChatDataManager.Contacts)
            contact.Presence = ContactPresence.OFFLINE;
            fCntcListView.InvalidateWithViewPortPreserved();
        }

        private void SetContactOffline(ChatAccount account)
        {
            foreach (ChatContact contact in fDataManager.Contacts)
            {
                if (contact.OwnerAccntKey == account.Key) contact.Presence = ContactPresence.OFFLINE;
            }
            fCntcListView.InvalidateWithViewPortPreserved();
        }

        private void OnSessionChanged(ChatSession session)
        {
            OnPreviewChanged();
            fSessionListView.Refresh();
        }


        #region IChatRequestProcessor Members
        /// <summary>
        /// MoChat accounts go to MoChatComponent. Every other account, and a null account, is
        /// handled by this component over the communicator. This is why this class also implements
        /// NeedSignInOut, ApproveContact and the refresh members itself.
        /// </summary>
        public IChatRequestProcessor GetProcessor(ChatAccount account)
        {
            if (account != null && account.IsMoChat)
            {
                return MoChatComp;
            }
            return this;
        }
        /// <summary>
        /// Unlike the account overload, this one has no null check on the contact.
        /// </summary>
        public IChatRequestProcessor GetProcessor(ChatContact contact)
        {
            if (contact.IsMoChat)
            {
                return MoChatComp;
            }
            return this;
        }
#endregion

#region MoChat event handling
        /// <summary>
        /// MoChat contacts reach the session code through their ChatCnctAdapter, so MoChat chats
        /// use the same ChatSession path as other accounts.
        /// </summary>
        private void OnMoChatCompChatRequested(MoContact receipient)
        {
            //create a new session and activate it.
            OpenSession(MoChatComp.MoChatAccnt, receipient.ChatCnctAdapter);
        }

        private void OnMoChatCompMsgRecved(MoContact sender, ChatMsgType msgType, object content)
        {
            OnNewMsgRecved(MoChatComp.MoChatAccnt, sender.ChatCnctAdapter, msgType, content);
            
        }

        /// <summary>
        /// Reacts only while the contact list shows a MoChat account. Contacts of other accounts
        /// are not affected.
        /// </summary>
        private void OnMoChatCompContactUpdated(MoContact contact)
        {
            if (fCntcListView.Account != null && fCntcListView.Account.IsMoChat)
            {
                fCntcListView.Sort();
            }
        }
        private void OnMoChatContactCollChanged(MoChatComponent component)
        {
            if (fCntcListView.Account != null && fCntcListView.Account.IsMoChat)
            {
                fCntcListView.InvalidateWithViewPortPreserved();
            }
        }
#endregion

        /// <summary>
        /// Once the user switches to this component, ATTENTION drops back to NORMAL and the
        /// home-screen event is withdrawn.
        /// </summary>
        private void OnCurComponentChanged(IComponent cur)
        {
            if (cur == this)
            {
                ChangeStatus(ComponentStatus.NORMAL);
                DismissHomePluginEvent();
            }
        }

        private void OnViewShown(object sender, SmartEventArgs args)
        {
            MoApp.INST.ComponentManager.AcitveComponent = this;
        }

        #region Communicator Requests

        /// <summary>
        /// Presence is set to SIGNING_IN before sending. The account key is passed as the request's
        /// reply parameter, and OnLoginRecved reads it back with GetReplyParam to find the account.
        /// </summary>
        public void RequestLogin(ChatAccount account)
        {
            ChangeAccountPresence(account, ContactPresence.SIGNING_IN);
            SendRequest(new ChatPacket(Action.LOGIN, account), null, account.Key);
        }
        /// <summary>
        /// Does nothing for an account already offline. Otherwise the account is marked offline as
        /// soon as the request is sent, without waiting, because the LOGOUT reply is ignored in
        /// DoProcessPacket.
        /// </summary>
        public void RequestLogout(ChatAccount account)
        {
            if (!account.IsOffline)
            {
                SendRequest(new ChatPacket(Action.LOGOUT, account), null, account.Key);
                ChangeAccountPresence(account, ContactPresence.OFFLINE);
                AccntListView.RefreshWithViewPortPreserved();
            }
        }
        public void RequestGetOnlineContact(ChatAccount account)
        {
            SendRequest(new ChatPacket(Action.GET_ONLINE_CONTACTS, account));
        }

        public void RequestGetOfflineContact(ChatAccount account)
        {
            SendRequest(new ChatPacket(Action.GET_OFFLINE_CONTACTS, account));
        }

        /// <summary>
        /// A silent request carries no progress box and no reply parameter. The non-silent form
        /// passes the box as both, and OnGetMyAccntRecved closes it when the reply arrives.
        /// </summary>
        public void RequestGetMyAccnts(bool isSilent)
        {
            if (isSilent)
            {
                SendRequest(new ChatPacket(Action.GET_MYACCOUNTS));
            }
            else
            {

                SmartProgressMsgBox progressMsg = SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING_CHAT_ACCOUNTS"));
                SendRequest(new ChatPacket(Action.GET_MYACCOUNTS), progressMsg, progressMsg);
            }
        }

        public void RequestRegisterAccnt(ChatAccount account)
        {
            SmartProgressMsgBox progress = SmartProgressMsgBox.Progress(StringResources.INST.Get("WAITING_FOR_VERIFICATION"));
            SendRequest(new ChatPacket(Action.REGISTER_ACCOUNT, account), progress, progress);
        }

        /// <summary>
        /// Each account is removed locally right after its delete request is sent, without waiting
        /// for a reply, because DELETE_ACCOUNT replies are ignored.
        /// </summary>
        public void RequestDelAccnts(ChatAccount[] accounts)
        {
            for (int ii = 0; ii < accounts.Length; ii++)
            {
                fDataManager.RemoveAccount(accounts[ii]);
                SendRequest(new ChatPacket(Action.DELETE_ACCOUNT, accounts[ii]));

            }
            AccntListView.Refresh();
        }

        /// <summary>
        /// Same local-first removal as accounts. The contact list is refreshed only when it is
        /// showing this account.
        /// </summary>
        public void RequestDelContacts(ChatAccount account, ChatContact[] contacts)
        {
            for (int ii = 0; ii < contacts.Length; ii++)
            {
                SendRequest(new ChatPacket(Action.DELETE_CONTACT, account, contacts[ii]));
                fDataManager.RemoveContact(contacts[ii]);
            }
            if (ContactListView.Account == account) ContactListView.Refresh();
        }

        public void RequestAddContact(ChatAccount account, ChatContact contact)
        {
            //send add contact request
            SendRequest(new ChatPacket(Action.ADD_CONTACT, account, contact));
            
            //add contact but not update. because account status may be offline
            fDataManager.AddContact(contact);
            if (ContactListView.Account == account)
            {
                ContactListView.RefreshWithViewPortPreserved();

            }
        }

        /// <summary>
        /// Builds the message as id|name|size. For example, id "a1", name "x.txt" and size 42 give
        /// "a1|x.txt|42". The outgoing "has been sent" entry is added to the session even when no
        /// processor is found.
        /// </summary>
        public void RequestSendFile(ChatSession session, string fileID, string fileName, int fileSize)
        {
            //FILE_ID|FILE_NAME|FILE_SIZE
            string content = fileID + "|" + fileName + "|" + fileSize;
            IChatRequestProcessor processor = GetProcessor(session.Account);
            if(processor != null) processor.SendChatMsg(session, ChatMsgType.FILE, content);
            string msg = StringResources.INST.Get("FILE") + " " + fileName + " " + StringResources.INST.Get("HAS_BEEN_SENT");
            session.AddChatEntry(new ChatEntry(msg, ChatEntryType.OUTGOING));
        }

        /// <summary>
        /// The same bytes are sent and then decoded into a Bitmap, so the sender's session shows
        /// the picture after a text caption.
        /// </summary>
        public void RequestSendSnapshot(ChatSession session, byte[] content)
        {
            IChatRequestProcessor processor = GetProcessor(session.Account);
            if(processor != null) processor.SendChatMsg(session, ChatMsgType.IMG, content);
            session.AddChatEntry(new ChatEntry(StringResources.INST.Get("SENT_PICTURE"), ChatEntryType.OUTGOING));
            System.IO.MemoryStream byteStrem = new System.IO.MemoryStream(content);
            Bitmap snapshotimg = new Bitmap(byteStrem);
            session.AddChatEntry(new ChatEntry(snapshotimg));
        }
        /// <summary>
        /// This path handles only TEXT. Other message types passed here send nothing.
        /// </summary>
        public void SendChatMsg(ChatSession session, ChatMsgType msgType, object content)
        {
            switch (msgType)
            {
                case ChatMsgType.TEXT:
                    SendPacket(new ChatPacket(Action.CHAT, session.Account, session.Contact, content));
                    break;
            }
        }
        public void RequestGetVerCode(ChatAccount account, VerCodeNeedRefreshType bNeedFresh)
        {
            SendRequest(new ChatPacket(Action.GET_VCODE, account, bNeedFresh));
        }
        public void RequestContinueLoginWithVCode(ChatAccount account, string verCode)
        {
            SendRequest(new ChatPacket(Action.CONTINUE_LOGIN_WITH_VCODE, account, verCode));
        }

        #endregion

        #region Communicator Response

        /// <summary>
        /// The accounts are copied to an array first, so removing them does not change the
        /// collection being looped over. Accounts not in the reply are removed, then every account
        /// in the reply is passed to AddAccount, so the local list follows the server.
        /// </summary>
        private void OnGetMyAccntRecved(ChatPacket packet, string msgID)
        {
            //remove accnts in data manager but not in packet.Content
            ChatAccount[] accounts = new ChatAccount[fDataManager.Accounts.Count];
            fDataManager.Accounts.CopyTo(accounts, 0);
            int ii;
            for (ii = 0; ii < accounts.Length; ii++)
            {
                if (!packet.Content.Contains(accounts[ii]))
                {
                    fDataManager.RemoveAccount(accounts[ii]);
                }
            }

            //add accnts in packet.Content
            foreach (ChatAccount account in packet.Content)
            {
                fDataManager.AddAccount(account);
            }

            AccntListView.Refresh();
            SmartMsgBox progressMsg;
            // Closes the progress box only for a non-silent request. A silent one has no reply
            // parameter, so the cast gives null.
            if ((progressMsg = GetReplyParam(msgID) as SmartMsgBox) != null) progressMsg.Close();

        }
        
        private void OnRegisterAccntReceived(ChatPacket packet, string msgID)
        {
            AccntEditorView.DoProcessPacket(packet);
            SmartMsgBox progress;
            if ((progress = GetReplyParam(msgID) as SmartMsgBox) != null) progress.Close();
        }

        /// <summary>
        /// The reply lists the account at index 0 and the LoginResult after it. Index 0 is removed
        /// so the result moves to index 0. An unsolicited login reply has no reply parameter, so
        /// the key is taken from the packet's own account.
        /// </summary>
        private void OnLoginRecved(ChatPacket packet, string msgID)
        {
            string accntKey = GetReplyParam(msgID) as string;
            //fake request have no reply param.
            if (accntKey == null)
            {
                accntKey = ((ChatAccount)packet.Content[0]).Key;

            }
            ChatAccount accnt = default(ChatAccount);
            LoginResult result;
            packet.Content.RemoveAt(0);
            // The result is applied only when it is present, the account is known locally and that
            // account is still logging in. Other replies only trigger the list redraw below.
            if (packet.Content.Count > 0 && accntKey != null && (accnt = fDataManager.GetAccnt(accntKey)) != null && accnt.IsLoggingin)
            {
                result = (LoginResult)packet.Content[0];
                if (result == LoginResult.SUCCEED) ChangeAccountPresence(accnt, ContactPresence.ONLINE);
                else if(result == LoginResult.ERR_NEED_VCODE)
                {
                    // If the user is looking at this account's contact list, the code view opens
                    // at once. Otherwise it is only flagged with NeedToShow.
                    if(MoApp.INST.Renderer.TopCanvas is ChatContactListView && fCntcListView.Account == accnt)
                    {
                        ChatVerificationCodeView.ChatAccount = accnt;
					    ChatVerificationCodeView.Show();
                    }
                    else
                    {
                        ChatVerificationCodeView.ChatAccount = accnt;
                        ChatVerificationCodeView.NeedToShow = true;
                    }

                }
                else ChangeAccountPresence(accnt, ContactPresence.OFFLINE);
            }
            AccntListView.InvalidateWithViewPortPreserved();


        }

        /// <summary>
        /// The code image is read from Content[1]. A pending request box for this message, if any,
        /// is closed first.
        /// </summary>
        private void OnVCodeRecved(ChatPacket packet, string msgID)
        {
            if(HasRequestMsgBox(msgID))GetRequestMsgBox(msgID).Close();
            ChatVerificationCodeView.SetVCode((Image)packet.Content[1]);
        }

        private void OnGetOfflineContactRecved(ChatPacket packet, string msgID)
        {
            OnContactUpdatedRecved(packet, msgID);
            
        }

        private void OnGetOnlineContactRecved(ChatPacket packet, string msgID)
        {
            OnContactUpdatedRecved(packet, msgID);
        }
        /// <summary>
        /// Content[0] names the account and it is swapped for the local instance by key. Replies
        /// for unknown accounts are dropped. Every later item is a contact: it is stamped with the
        /// owner key and merged into the data manager. The preview refreshes for each contact that
        /// has an open session.
        /// </summary>
        private void OnContactUpdatedRecved(ChatPacket packet, string msgID)
        {
            ChatAccount accnt = packet.Content[0] as ChatAccount;
            if (accnt != null) accnt = fDataManager.GetAccnt(accnt.Key);
            if (accnt != null)
            {
                for (int ii = 1; ii < packet.Content.Count; ii++)
                {
                    ChatContact contact = packet.Content[ii] as ChatContact;
                    contact.OwnerAccntKey = accnt.Key;
 					fDataManager.AddOrUpdateContact(contact);
                    if (fSessionMgr.HasSession(contact))
                    {
                        OnPreviewChanged();
					}
                }
                if (ContactListView.Account == accnt)
                {
                    ContactListView.InvalidateWithViewPortPreserved();
                }
            }
        }

        /// <summary>
        /// Needs the account at Content[0] and the DisconnectedReason at Content[1]. A message is
        /// shown only when the account was not already offline, so a repeated disconnect for the
        /// same account stays silent. The account list is refreshed either way.
        /// </summary>
        private void OnDisconnectedRecved(ChatPacket packet, string msgID)
        {
            if (packet.Content.Count > 1)
            {
                ChatAccount accnt = packet.Content[0] as ChatAccount;
                if (accnt != null) accnt = fDataManager.GetAccnt(accnt.Key);
                DisconnectedReason reason = (DisconnectedReason)packet.Content[1];
                if (accnt != null)
                {
                    if (accnt.Presence != ContactPresence.OFFLINE)
                    {
                        ChangeAccountPresence(accnt, ContactPresence.OFFLINE);
                        if (reason == DisconnectedReason.KICKED) SmartMsgBox.Info(string.Format(StringResources.INST.Get("CHAT_ACCNT_KICKED"), accnt.ID)).Show();
                        else SmartMsgBox.Info(string.Format(StringResources.INST.Get("CHAT_ACCNT_NET_ERR"), accnt.ID)).Show();

                    }
                }
            }
            fAccntListView.RefreshWithViewPortPreserved();
        }
        /// <summary>
        /// Content order is contact at 0, account at 1, text at 2. Packets with fewer than three
        /// items are ignored.
        /// </summary>
        private void OnChatRecved(ChatPacket packet, object msgID)
        {
            if (packet.Content.Count > 2)
            {
                ChatAccount account = packet.Content[1] as ChatAccount;
                ChatContact contact = packet.Content[0] as ChatContact;
                string content = packet.Content[2] as string;
                OnNewMsgRecved(account, contact, ChatMsgType.TEXT, content);
            }
        }



        #endregion
		#region IPacketProcessor Implementors

        /// <summary>
        /// Decodes the payload into a ChatPacket and sends it to the handler for its action.
        /// ADD_CONTACT, DELETE_CONTACT, DELETE_ACCOUNT, LOGOUT and ON_NOTIFICATION are accepted and
        /// ignored. Any exception from decoding or a handler is logged, not rethrown.
        /// </summary>
        protected override void DoProcessPacket(IPacket p2pPacket, string msgID)
        {
            try
            {
                ChatPacket packet = ChatPacket.FromByte(p2pPacket.Payload);
                switch (packet.Action)
                {
                    case Action.CHAT:
                        OnChatRecved(packet, msgID);
                        break;
                    case Action.ADD_CONTACT:
                        break;
                    case Action.DELETE_CONTACT:
                        break;
                    case Action.REGISTER_ACCOUNT:
                        OnRegisterAccntReceived(packet, msgID);
                        break;
                    case Action.DELETE_ACCOUNT:
                        break;
                    case Action.GET_MYACCOUNTS:
                        OnGetMyAccntRecved(packet, msgID);
                        break;
                    case Action.GET_OFFLINE_CONTACTS:
                        OnGetOfflineContactRecved(packet, msgID);
                        break;
                    case Action.GET_ONLINE_CONTACTS:
                        OnGetOnlineContactRecved(packet, msgID);
                        break;
                    case Action.LOGIN:
                        OnLoginRecved(packet, msgID);
                        break;
                    case Action.LOGOUT:
                        break;
                    case Action.ON_CONTACT_UPDATED:
                        OnContactUpdatedRecved(packet, msgID);
                        break;
                    case Action.ON_DISCONNECTED:
                        OnDisconnectedRecved(packet, msgID);
                        break;

                    case Action.ON_NOTIFICATION:
                        break;
                    case Action.GET_VCODE:
                        OnVCodeRecved(packet, msgID);
                        break;
                }
            }            
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Error while processing IM packet", e);
            }
        }

        protected override ILog ChildLogger
        {
            get {return Logger;}
        }

        public override RouteInfo[] GetPacketsRouteInfo()
        {
            return Constants.PACKETS_ROUTE_INFO;
        }
        #endregion

        #region CommunicatorEventHandler Implementor
        /// <summary>
        /// Going offline records each online account in fAccntToRecover, once only, while holding
        /// the account list's SyncRoot, then marks everything offline. Coming back online sends a
        /// login request for each recorded account and clears the list. If no accounts are known
        /// yet, it also fetches them silently.
        /// </summary>
        public void CommunicatorStatusChanged(ICommunicator communicator, CommunicatorStatus status)
        {
            fCntcListView.UpdateMenu();
            switch (status)
            {
                case CommunicatorStatus.OFFLINE:
                    lock(fDataManager.Accounts.SyncRoot)
                    {
                        foreach (ChatAccount account in fDataManager.Accounts)
                        {
                            if(account.IsOnline)
                            {
                                if (!fAccntToRecover.Contains(account)) fAccntToRecover.Add(account);
                            }
                        }
                    }
                    SetContactOffline();
                    SetAccountOffline();
                    break;
                case CommunicatorStatus.ONLINE:
                    for (int ii = 0; ii < fAccntToRecover.Count; ii++)
                    {
                        RequestLogin((ChatAccount)fAccntToRecover[ii]);
                    }
                    fAccntToRecover.Clear();
                    if (fDataManager.Accounts.Count == 0) RequestGetMyAccnts(true);
                    AccntListView.Update();
                    AccntListView.Invalidate();
                    break;
                
            }
        }
        #endregion
        /// <summary>
        /// Holds the accounts that were online when the communicator dropped, so that the ONLINE
        /// branch of CommunicatorStatusChanged can log them in again.
        /// </summary>
        private System.Collections.ArrayList fAccntToRecover = new System.Collections.ArrayList();

        #region ISmartIndicatorProvider Members

        public event SmartIndicatorChangedHandler IndicatorChanged;

        public bool ShowIndicator
        {
            // The indicator shows only in ATTENTION, which OnNewMsgRecved sets when a message
            // arrives while another component is active.
            get{return fStatus == ComponentStatus.ATTENTION;}
        }

        public Image IndicatorImage
        {
            get{return ImageResources.INST.Get("_IND_G");}
        }

        /// <summary>
        /// Counts sessions with unread messages under the session manager's SyncRoot. Exactly one
        /// opens that session directly. Any other count opens the session list.
        /// </summary>
        public void OnIndicatorNoticed()
        {
            //open the next session with unread message.
            ChatSession unopened = null;
        
            int cnt_unopen = 0;
            lock(fSessionMgr.SyncRoot)
            {
                for (int ii = 0; ii < fSessionMgr.Sessions.Count; ii++)
                {
                    if (fSessionMgr.SessionAt(ii).HasUnreadMsg)
                    {
                        cnt_unopen++;
                        unopened = fSessionMgr.SessionAt(ii);

                    }

                }
            }

            if(cnt_unopen == 1)
            {
                OpenSession(unopened);
            }
            else if(cnt_unopen > 1)
            {
                fSessionListView.Show();
            }
            else
            {
                //open all session...
                fSessionListView.Show();
            }
        }

        private void OnIndicatorChanged()
        {
            if (IndicatorChanged != null) IndicatorChanged(this);
        }
        #endregion

        #region IScreenPluginEventProvider Members
        public event ScreenPluginEventPostedHandler EventPosted;
        public event ScreenPluginEventDismissedHandler EventDismissed;

        #endregion

        #region IScreenPluginEventUser Members
        /// <summary>
        /// Noticing the home-screen event works the same as noticing the indicator.
        /// </summary>
        public void OnEventNoticed()
        {
            OnIndicatorNoticed();
        }

        private void PostHomePluginEvent(string eventMsg)
        {
            if (EventPosted != null) EventPosted(this, eventMsg);
        }

        private void DismissHomePluginEvent()
        {
            if (EventDismissed != null) EventDismissed(this);
        }
        #endregion

        /// <summary>
        /// Keeps the upload details in fields so they can travel to the UI thread as one
        /// parameterless EventHandler through Renderer.Invoke.
        /// </summary>
        private class UpdateFileSentTask
        {
            internal readonly EventHandler TaskEventHandler;
            private ChatSessionView fView;
            private string fFileID;
            private string fFileName;
            private int fFileSize;
            public UpdateFileSentTask(ChatSessionView renderer, string fileID, string fileName, int fileSize)
            {
                fView = renderer;
                fFileID = fileID;
                fFileName = fileName;
                fFileSize = fileSize;
                TaskEventHandler = this.UpdateSessionView;
            }
            private void UpdateSessionView(object sender, EventArgs args)
            {
                fView.OnUploadFinish(fFileID, fFileName, fFileSize);
            }
        }

        /// <summary>
        /// The notice goes only to a chat view that is currently the top canvas. If another canvas
        /// is on top, the upload-finished notice is dropped.
        /// </summary>
        private void OnUploadFinished(string fileID, string fileName, int fileSize, string parentFileID)
        {
            //call from Files Component thread. should pop up thw window in main thread.
            if (MoApp.INST.Renderer.TopCanvas is ChatSessionView)
            {
                ChatSessionView cansessionview = (ChatSessionView)MoApp.INST.Renderer.TopCanvas;
                cansessionview.Renderer.Invoke(new UpdateFileSentTask(cansessionview,fileID,fileName,fileSize).TaskEventHandler);
            }
        }

        /// <summary>
        /// These members answer for accounts handled by this component, not MoChat. They require
        /// sign-in, so OpenContactListView may start a login. They give no contact approval and no
        /// contact refresh.
        /// </summary>
        public bool NeedSignInOut
        {
            get{return true;}
        }

        public void ApproveContact(ChatContact contact)
        {
            //do nothing
        }

        #region IRefresh Members

        public bool AllowRefreshContact
        {
            get
            {
                return false;
            }
        }

        public void RefreshContact(ChatAccount accnt)
        {
        }

        #endregion
        /// <summary>
        /// Finds the instance this component holds: the single MoChat account for MoChat, otherwise
        /// a lookup by key, which returns null for unknown accounts.
        /// </summary>
        private ChatAccount GetLocalAccnt(ChatAccount account)
        {
            if (account.IsMoChat)
            {
                return MoChatComp.MoChatAccnt;
            }
            return fDataManager.GetAccnt(account.Key);
        }
        /// <summary>
        /// MoChat contacts are looked up through the adapter's Adaptee.UirID and return that
        /// contact's ChatCnctAdapter. Other contacts are looked up by key.
        /// </summary>
        private ChatContact GetLocalContact(ChatContact contact)
        {
            if (contact.IsMoChat)
            {
                return MoChatComp.GetContact(((MoContact.ChatContactAdapter)contact).Adaptee.UirID).ChatCnctAdapter;
            }
            return fDataManager.GetContact(contact.Key);
        }
        /// <summary>
        /// Shared by network chat packets and MoChat messages. Messages for an unknown account, or
        /// with no contact, are dropped. A contact not yet known is added to the data manager and
        /// used as given. The message goes into the contact's existing session, or into a new
        /// session that is added afterwards. Then the component status, indicator, home event and
        /// sound are updated.
        /// </summary>
        private void OnNewMsgRecved(ChatAccount account, ChatContact contact, ChatMsgType messageType, object content)
        {
            try
            {
                if (account != null)
                {
                    account = GetLocalAccnt(account);
                }
                if (account == null)
                {
                    return;
                }
                if (contact == null)
                {
                    return;
                }
                // The contact gets the account's key and type before the local lookup, so a
                // contact that turns out to be new is stored with its owner already set.
                ChatContact fromKey = contact;
                if (contact != null)
                {
                    contact.OwnerAccntKey = account.Key;
                    fromKey.OwnerAccntKey = account.Key;
                    contact.Type = account.Type;
                    fromKey.Type = account.Type;
                    contact = GetLocalContact(contact);
                }
                if (contact == null)
                {
                    fDataManager.AddContact(fromKey);
                    if (fCntcListView.Account == account) fCntcListView.RefreshWithViewPortPreserved();
                    contact = fromKey;
                }



                if (account != null && contact != null)
                {
                    if (fSessionMgr.HasSession(contact))
                    {
                        switch (messageType)
                        {
                            case ChatMsgType.TEXT:
                                // FILE messages add no entry here. TEXT adds the text, and IMG
                                // adds a caption followed by the decoded bitmap.
                                fSessionMgr.GetSession(contact).AddChatEntry(new ChatEntry((string)content, ChatEntryType.INCOMING));    
                                break;
                            case ChatMsgType.IMG: 
                                fSessionMgr.GetSession(contact).AddChatEntry(new ChatEntry(StringResources.INST.Get("RECEIVED_PICTURE"), ChatEntryType.INCOMING));
                                System.IO.MemoryStream incomStrem = new System.IO.MemoryStream((byte[])content);
                                Bitmap facialimg = new Bitmap(incomStrem);
                                fSessionMgr.GetSession(contact).AddChatEntry(new ChatEntry(facialimg));
                                break;
                            case ChatMsgType.FILE:
                                break;
                        }
                        if (MoApp.INST.Renderer.TopCanvas is ChatSessionView) MoApp.INST.Renderer.InvalidateCanvas();
                    }
                    else
                    {
                        //not just retreive, create a new session w/o open.
                        ChatSession newSession = new ChatSession(account, contact);
                        switch (messageType)
                        {
                            case ChatMsgType.TEXT:
                                newSession.AddChatEntry(new ChatEntry((string)content, ChatEntryType.INCOMING));
                                break;
                            case ChatMsgType.IMG: 
                                newSession.AddChatEntry(new ChatEntry(StringResources.INST.Get("RECEIVED_PICTURE"), ChatEntryType.INCOMING));
                                    System.IO.MemoryStream incomStrem = new System.IO.MemoryStream((byte[])content);
                                Bitmap facialimg = new Bitmap(incomStrem);
                                newSession.AddChatEntry(new ChatEntry(facialimg));
                                break;
                            case ChatMsgType.FILE:
                                break;
                        }

                        AddSession(newSession);
                        
                        if (MoApp.INST.Renderer.TopCanvas is ChatSessionView)
                        {
                            MoApp.INST.Renderer.InvalidateCanvas();
                        }
                    }
                    if (fCntcListView.Account == account) fCntcListView.Repaint();
                }
                // ATTENTION and the indicator are raised only when another component is active.
                // Switching back to this one clears them in OnCurComponentChanged.
                if (!BeingUsed)
                {
                    ChangeStatus(ComponentStatus.ATTENTION);
                    OnIndicatorChanged();
                }
                // With the renderer hidden, a home-screen event gives the count of sessions with
                // unread messages. A count of 1 uses the singular text and any other count uses
                // the plural.
                if (!MoApp.INST.Renderer.IsShown)
                {
                    int cnt_unopen = 0;
                    lock(fSessionMgr.SyncRoot)
                    {

                        for (int ii = 0; ii < fSessionMgr.Sessions.Count; ii++)
                        {
                            if (fSessionMgr.SessionAt(ii).HasUnreadMsg)
                            {
                                cnt_unopen++;
                            }

                        }
                    }
                    PostHomePluginEvent(StringResources.INST.Get("YOU_HAVE_GOT") + " " + cnt_unopen + " " + ((cnt_unopen == 1) ? StringResources.INST.Get("UNREAD_CHAT") : StringResources.INST.Get("UNREAD_CHATS")));
                }
                // The sound plays for every message that gets this far, whether or not the
                // component is active.
                MoApp.INST.Notify(fNotifySound);
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled) Logger.Error("OnNewMsgRecved", e);
            }
        }
    }
}
