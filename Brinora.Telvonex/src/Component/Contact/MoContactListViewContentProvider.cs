/*
 * The MoChat friends as entries of the contacts' friend list.
 */
using System.Collections;
using Brinora.Telvonex.Component.MoChat;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Contact
{
    public class MoContactListViewContentProvider : ISmartListContentProvider
    {
        public ISmartListEntry[] GetEntries(object input)
        {
            ICollection contacts = input as ICollection;
            if (contacts == null) return new ISmartListEntry[0];
            lock (contacts.SyncRoot)
            {
                ArrayList entries = new ArrayList(contacts.Count);
                foreach (MoContact contact in contacts) entries.Add(contact.CnctItemAdapter);
                return (ISmartListEntry[])entries.ToArray(typeof(ISmartListEntry));
            }
        }
    }
}
