using System;
using System.Collections;
using Brinora.Telvonex.Component.MoChat;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Chat {
    // The contacts of the chat accounts, then the MoChat friends as chat contacts; the contact list
    // view keeps those of the account it shows.
    public class ContactListViewContentProvider : ISmartListContentProvider {

        private ICollection fMoChatContacts;

        public ContactListViewContentProvider(ICollection moChatContacts) {
            fMoChatContacts = moChatContacts;
        }

        public ISmartListEntry[] GetEntries(Object obj) {
            ArrayList items = new ArrayList();
            if (obj is ICollection) {
                lock (((ICollection)obj).SyncRoot) items.AddRange((ICollection)obj);
            }
            if (fMoChatContacts != null) {
                lock (fMoChatContacts.SyncRoot) {
                    foreach (MoContact contact in fMoChatContacts) items.Add(contact.ChatCnctAdapter);
                }
            }
            return (ISmartListEntry[])items.ToArray(typeof(ISmartListEntry));
        }
    }
}
