using System;
using System.IO;
using System.Security;
using System.Drawing;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.Chat
{
    public class ChatContact : ISmartListEntry, IComparable
    {
        protected IChatUIR fContactUIR;      
        private string fOwnerAccntKey;
        private bool fIsChatting;
        private bool fHasUnreadChatMsg;            
        private string fKey;
        static bool sShowNick = true;
        internal static bool ShowNick { get => sShowNick; set => sShowNick = value; }

        public event ChatContactEventHandler PresenceChanged;
        public event ChatContactEventHandler NickChanged;
        public event ChatContactEventHandler ApprvChanged;

        public virtual ApproveStatus ApprStatus { get => ApproveStatus.APPROVED; }
        public string Key { 
            get
            {
                if (fKey == null)
                    fKey = fContactUIR.ID + fOwnerAccntKey;
                return fKey;
            }
        }
        public string ID { get => fContactUIR.ID; }
        public string Nick { get => fContactUIR.Nick; }
        public AccountType Type
        {
            get => fContactUIR.Type;
            set
            {
                fContactUIR.Type = value;
                fKey = null;
            }
        }
        public ContactPresence Presence
        {
            get =>  fContactUIR.Presence;
            set
            {
                if (fContactUIR.Presence == value) 
                    return;
                fContactUIR.Presence = value;

                OnPresenceChanged();
            }
        }
        public bool IsOnline => fContactUIR.Presence == ContactPresence.ONLINE || fContactUIR.Presence == ContactPresence.BUSY || fContactUIR.Presence == ContactPresence.AWAY;
        public bool IsOffline => fContactUIR.Presence == ContactPresence.OFFLINE;

        public string OwnerAccntKey
        {
            get => fOwnerAccntKey;
            set
            {
                fOwnerAccntKey = value;
                fKey = null;
            }
        }
        public bool IsChatting { get => fIsChatting; set => fIsChatting = value; }
        public bool HasUnreadMsg { get => fHasUnreadChatMsg; set => fHasUnreadChatMsg = value; }
        public bool IsMoChat { get => Type == AccountType.MOCHAT; }

        public string DisplayName
        {
            get
            {
                if (!AbstractStringResources.IsEmptyString(fContactUIR.Nick))
                    return fContactUIR.Nick;
                return fContactUIR.ShortID;
            }
        }
        public virtual string ShortID { get => ID; }

        public ChatContact(AccountType type, string id, string ownerAccntKey)
            : this(new ChatUIR(id, type) as IChatUIR, ownerAccntKey)
        {
        }

        public ChatContact(IChatUIR charUIR, string ownerAccntKey)
        {
            fContactUIR = charUIR;
            OwnerAccntKey = ownerAccntKey;
            fIsChatting = false;
            fHasUnreadChatMsg = false;
        }
        public ChatContact() : this(new ChatUIR() as IChatUIR, "") { }
        public void MergeChange(ChatContact contact)
        {
            ContactPresence prePresence = Presence;
            string preNick = Nick;
            ApproveStatus preApprStatus = ApprStatus;
            fContactUIR.MergeChange(contact.fContactUIR);
            if (prePresence != fContactUIR.Presence)
            {
                OnPresenceChanged();
            }
            if (preNick != Nick)
            {
                OnNickChanged();
            }
            if (preApprStatus != ApprStatus)
            {
                OnApproveStatusChanged();
            }
        }

        public void ToStream(Stream stream) { ((IStorable)fContactUIR).ToStream(stream); }
        public void ToStream(Stream stream, UIRFieldType[] fields) { fContactUIR.ToStream(stream, fields); }
        public void FromStream(Stream stream) { fContactUIR.FromStream(stream); }


        #region Event handlers/raisers

        private void OnNickChanged()
        {
            if (NickChanged != null)
                NickChanged(this);
        }

        private void OnPresenceChanged()
        {
            if (PresenceChanged != null)
                PresenceChanged(this);
        }

        private void OnApproveStatusChanged()
        {
            if (ApprvChanged != null)
                ApprvChanged(this);
        }


        #endregion



        #region Implements ISmartListEntry

        public Image Icon
        {
            get
            {
                if (IsChatting)
                {
                    if (HasUnreadMsg)
                    {
                        if (IsOnline)
                            return ImageResources.INST.Get("_IND_G");
                        return ImageResources.INST.GetGrayScale("_IND_G");
                    }
                    else
                    {
                        if (IsOnline)
                            return ImageResources.INST.Get("_IND");
                        return ImageResources.INST.GetGrayScale("_IND");
                    }
                }
                else
                {
                    if (IsOnline)
                        return ImageResources.INST.Get("CONTACT");
                    return ImageResources.INST.GetGrayScale("CONTACT");
                }
            }
        }

        public Image SecondaryIcon
        {
            get
            {
                Image image = AbstractImageResources.EMPTY_IMAGE;

                if (ApprStatus == ApproveStatus.APPROVED)
                {
                    switch (Presence)
                    {
                        case ContactPresence.AWAY:
                            image = ImageResources.INST.Get("AWAY");
                            break;
                        case ContactPresence.BUSY:
                            image = ImageResources.INST.Get("BUSY");
                            break;
                    }
                }
                else
                {
                    image = ImageResources.INST.Get("UNAPPR");
                }
                return image;
            }
        }

        public int NumOfTextLines { get => 1; }

        public string LineTextAt(int index)
        {
            if (index == 0)
                return sShowNick ? DisplayName : fContactUIR.ShortID;
            else
                return "";
        }

        public Color LineForeColorAt(int index) { return Color.Black; }

        public string AdditionalInfoText { get => ""; }

        public Color AdditionalInfoForeColor { get => Color.Black; }

        public bool IsCheckable { get => true; }

        #endregion

        public int CompareTo(object obj)
        {
            ChatContact c = obj as ChatContact;
            if (c != null)
            {
                if (OwnerAccntKey == c.OwnerAccntKey && ID == c.ID)
                {
                    return 0;
                }
                else
                {
                    if ((Presence != ContactPresence.OFFLINE && c.Presence != ContactPresence.OFFLINE)
                        || (Presence == ContactPresence.OFFLINE && c.Presence == ContactPresence.OFFLINE))
                    {
                        if (OwnerAccntKey != c.OwnerAccntKey)
                        {
                            return OwnerAccntKey.CompareTo(c.OwnerAccntKey);
                        }
                        else
                        {
                            return DisplayName.CompareTo(c.DisplayName);
                        }
                    }
                    else
                    {
                        //Keep offline user in the end
                        if (Presence == ContactPresence.OFFLINE)
                            return 1;
                        return -1;
                    }
                }
            }
            else
            {
                return -1;
            }
        }

        public override int GetHashCode() { return Key.GetHashCode(); }

        public override bool Equals(object obj) { return CompareTo(obj) == 0; }
    }
}
