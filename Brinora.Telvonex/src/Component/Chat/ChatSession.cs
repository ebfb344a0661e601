/*
 * One conversation with one contact of one account: the log of its entries (the document the
 * history viewer shows), its unread flag and its status, ONLINE while both the account and the
 * contact are online. The session that is on screen is the active one; entries added to any other
 * mark it unread until it is activated.
 */
using System;
using System.Collections;
using System.Drawing;

using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Chat
{
    public class ChatSession : ISmartDocument, IComponentPreviewEntry, ISmartListEntry
    {
        private static ChatSession gActiveSession;

        private ChatAccount fAccount;
        private ChatContact fContact;
        private SessionStatus fStatus;
        private ArrayList fEntries = new ArrayList();
        private bool fClosed;

        private ChatAccountEventHandler fAccountPresenceHandler;
        private ChatContactEventHandler fContactPresenceHandler;
        private ChatContactEventHandler fContactNickHandler;

        public event ChatSessionEventHandler ChatEntryChanged;
        public event ChatSessionEventHandler StatusChanged;
        public event ChatSessionEventHandler NickChanged;

        public static ChatSession ActiveSession
        {
            get { return gActiveSession; }
        }

        public ChatSession(ChatAccount account, ChatContact contact)
        {
            fAccount = account;
            fContact = contact;
            fContact.IsChatting = true;
            fStatus = CurrentStatus;

            fAccountPresenceHandler = new ChatAccountEventHandler(OnAccountPresenceChanged);
            fContactPresenceHandler = new ChatContactEventHandler(OnContactPresenceChanged);
            fContactNickHandler = new ChatContactEventHandler(OnContactNickChanged);
            fAccount.PresenceChanged += fAccountPresenceHandler;
            fContact.PresenceChanged += fContactPresenceHandler;
            fContact.NickChanged += fContactNickHandler;
        }

        public ChatAccount Account
        {
            get { return fAccount; }
        }

        public ChatContact Contact
        {
            get { return fContact; }
        }

        public SessionStatus Status
        {
            get { return fStatus; }
            set
            {
                if (fStatus == value) return;
                fStatus = value;
                if (StatusChanged != null) StatusChanged(this);
            }
        }

        public bool IsActive
        {
            get { return gActiveSession == this; }
        }

        public bool HasUnreadMsg
        {
            get { return fContact.HasUnreadMsg; }
        }

        public int NumOfEntries
        {
            get { lock (fEntries.SyncRoot) return fEntries.Count; }
        }

        public string DisplayName
        {
            get { return fContact.DisplayName; }
        }

        public Image Icon
        {
            get { return fContact.Icon; }
        }

        public void Activate()
        {
            gActiveSession = this;
            fContact.HasUnreadMsg = false;
        }

        public void Deactivate()
        {
            if (gActiveSession == this) gActiveSession = null;
        }

        public void AddChatEntry(ChatEntry entry)
        {
            lock (fEntries.SyncRoot)
            {
                if (fEntries.Count >= Constants.MAX_ENTRIES_PER_SESSION) fEntries.RemoveAt(0);
                fEntries.Add(entry);
            }
            if (!IsActive) fContact.HasUnreadMsg = true;
            if (ChatEntryChanged != null) ChatEntryChanged(this);
        }

        // Runs once: later calls find the session closed already.
        public void Close()
        {
            if (fClosed) return;
            fClosed = true;
            Deactivate();
            fContact.IsChatting = false;
            fContact.HasUnreadMsg = false;
            fAccount.PresenceChanged -= fAccountPresenceHandler;
            fContact.PresenceChanged -= fContactPresenceHandler;
            fContact.NickChanged -= fContactNickHandler;
        }

        private SessionStatus CurrentStatus
        {
            get { return fAccount.IsOnline && fContact.IsOnline ? SessionStatus.ONLINE : SessionStatus.OFFLINE; }
        }

        private void OnAccountPresenceChanged(ChatAccount account)
        {
            Status = CurrentStatus;
        }

        private void OnContactPresenceChanged(ChatContact contact)
        {
            Status = CurrentStatus;
        }

        private void OnContactNickChanged(ChatContact contact)
        {
            if (NickChanged != null) NickChanged(this);
        }

        #region ISmartDocument Members

        public bool SectionImmutable
        {
            get { return true; }
        }

        public SmartDocSection[] GetDocSection()
        {
            lock (fEntries.SyncRoot) return (SmartDocSection[])fEntries.ToArray(typeof(SmartDocSection));
        }

        public int HeaderSectionIdx
        {
            get { return NumOfEntries - 1; }
        }

        #endregion

        #region ISmartListEntry Members

        public Image SecondaryIcon
        {
            get { return fContact.SecondaryIcon; }
        }

        public int NumOfTextLines
        {
            get { return 1; }
        }

        public string LineTextAt(int index)
        {
            return index == 0 ? DisplayName : "";
        }

        public Color LineForeColorAt(int index)
        {
            return Color.Black;
        }

        public string AdditionalInfoText
        {
            get { return ""; }
        }

        public Color AdditionalInfoForeColor
        {
            get { return Color.Black; }
        }

        public bool IsCheckable
        {
            get { return false; }
        }

        public int CompareTo(object obj)
        {
            ChatSession other = obj as ChatSession;
            return other == null ? -1 : fContact.CompareTo(other.fContact);
        }

        #endregion
    }
}
