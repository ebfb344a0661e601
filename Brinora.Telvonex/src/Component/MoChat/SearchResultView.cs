/*
 * The users a friend search found; tapping one raises ContactItemClicked with its entry.
 */
using Brinora.Telvonex.Component.Contact;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.MoChat
{
    public class SearchResultView : BaseSmartListView
    {
        private MoChatComponent fComponent;

        public event MoChatComponent.ContactItemClickedHandler ContactItemClicked;

        public SearchResultView(MoChatComponent component)
        {
            fComponent = component;
            Title = StringResources.INST.Get("SEARCH_RESULT");
        }

        protected override void OnItemClicked()
        {
            ContactItem item = SelectedEntry as ContactItem;
            if (item != null && ContactItemClicked != null) ContactItemClicked(item);
        }

        protected override bool CanOpenEntry
        {
            get { return true; }
        }

        protected override void OnOpenFired()
        {
            OnItemClicked();
        }
    }

    public class SearchResultListViewContentProvider : ISmartListContentProvider
    {
        private MoChatComponent fComponent;

        public SearchResultListViewContentProvider(MoChatComponent component)
        {
            fComponent = component;
        }

        public ISmartListEntry[] GetEntries(object input)
        {
            System.Collections.ICollection contacts = input as System.Collections.ICollection;
            if (contacts == null) return new ISmartListEntry[0];
            lock (contacts.SyncRoot)
            {
                ISmartListEntry[] entries = new ISmartListEntry[contacts.Count];
                int i = 0;
                foreach (MoContact contact in contacts) entries[i++] = contact.SearchCntcItemAdapter;
                return entries;
            }
        }
    }
}
