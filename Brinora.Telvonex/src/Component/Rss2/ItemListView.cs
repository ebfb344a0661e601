/*
 * Lists the items of one RSS feed in descending order, with two wrapped lines each. A content
 * filter keeps only items whose parent feed ID matches the current feed, and changing Feed
 * re-filters and repaints. Showing the view or choosing refresh asks the component to load items
 * when online. Open, refresh, delete and subscribe plug into BaseSmartListView's command handling.
 */
using System.Collections;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.Rss2 {
    /// <summary> Show items in a channel </summary>
    internal sealed class ItemListView : BaseSmartListView {
        private Component fComponent;
        /// <summary> The feed to display </summary>
        private RssFeed fCurFeed;
        private SmartCommand fCmdSubscribe;
        /// <summary>
        /// Item count requested on the first load of a non-channel feed that has no items yet.
        /// </summary>
        private const int NUMBER_OF_PREVIEW_ITEMS = 20;

        internal RssFeed Feed {
            get { return fCurFeed; }
            set { 
                // Setting the same feed again returns early, with no re-filter or repaint.
                if (fCurFeed == value) return;
                fCurFeed = value; 
                // A null feed shows the generic RSS_ITEMS title.
                if (fCurFeed == null) Title = StringResources.INST.Get("RSS_ITEMS");
                else Title = fCurFeed.Title;
                Filter();
                Invalidate();
            }
        }

        internal ItemListView(Component component) {
            fComponent = component;
            
            fCmdSubscribe = new SmartCommand(StringResources.INST.Get("SUBSCRIBE"));
            fCmdSubscribe.Listener = this;

            // The filter reads Feed each time it runs, so it follows later changes of Feed without
            // being replaced.
            Order = SmartListSortOrder.DESC;
            AddContentFilter(new ItemListFilter(this));
            TextWrap = true;
            FixedListItemLines = 2;
        }


        // override UiView
        protected internal override void OnShown() {
            base.OnShown();
            MoApp.INST.ComponentManager.AcitveComponent = fComponent;

            // when this view becomes visible, populate it with the populated item list
            if ((NumOfItems == 0 || fCurFeed.NeedUpdate) && MoApp.INST.Communicator.IsOnline) {
                // Reached only when online and the list is empty or the feed is flagged for
                // update. NeedUpdate is cleared once the request is made. Feed must be set before
                // the view is shown, since it is dereferenced here and below.
                LoadItem();
                if (fCurFeed.NeedUpdate) fCurFeed.NeedUpdate = false;
            }

            // A mismatch between the feed's item count and the rows shown triggers a rebuild and a
            // repaint.
            if (Feed.NumOfItems != NumOfItems) {
                Update();
                Invalidate();
            }
        }

        /// <summary> Item clicked </summary>
        protected override void OnItemClicked() {
            ISmartListEntry entry = SelectedEntry;
            // The selected entry is cast to RssItem, so the list is expected to hold only RssItem
            // entries.
            if (entry != null) fComponent.OpenItemContentView((RssItem)entry);
        }

        protected override void OnOpenFired() {
            OnItemClicked();
        }

        protected override void OnRefreshFired() {
            if (MoApp.INST.Communicator.IsOnline) {
                LoadItem();
            }
            else {
                // When offline, refresh shows the online-only dialog instead of loading.
                MoApp.INST.PopOnlineOnlyFeatureDlg();
            }
        }

        protected override void OnDeleteFired() {
            fComponent.RemoveItemFromDB((RssItem[])CheckedEntries.ToArray(typeof(RssItem)));
        }

        protected override bool CanOpenEntry {
            get { return true; }
        }

        protected override bool CanRefreshEntries {
            get { return true; }
        }

        protected override bool CanDeleteEntry {
            // Deleting is offered only for channel feeds.
            get { return Feed.IsMyChannelFeed; }
        }

        protected override void ContributeMenuCmd(ArrayList cmds) {
            base.ContributeMenuCmd(cmds);
            // Subscribe is offered for every feed whose CategoryName differs from this literal.
            if (Feed.CategoryName != "__%MyC") cmds.Add(fCmdSubscribe);
        }

        public override void CommandFired(SmartCommand command, SmartCommandEventArgs e) {
            base.CommandFired(command, e);
            if (e.Handled) return;

            if (command == fCmdSubscribe) {
                fComponent.RequestAddFeed(Feed);
            }
	    }

        /// <summary> Load the new list of item from server for the current feed </summary>
        public void LoadItem() {
            RssFeed feed = Feed;
            if (feed != null) {
                // Channel feeds request new items. Other feeds request NUMBER_OF_PREVIEW_ITEMS
                // (20) when they hold no items, and pass 0 otherwise.
                if (feed.IsMyChannelFeed) {
                    fComponent.RequestListNewItems(feed);
                } else {
                    if (feed.NumOfItems == 0) {
                        fComponent.RequestListFeedItem(feed, NUMBER_OF_PREVIEW_ITEMS);
                    } else {
                        fComponent.RequestListFeedItem(feed, 0);
                    }
                }
            }
        }

        private class ItemListFilter : ISmartListContentFilter {
            private ItemListView fListView;

            internal ItemListFilter(ItemListView listView) {
                fListView = listView;
            }

            #region ISmartListContentFilter Members

            /// <summary>
            /// With no feed set, every entry passes. Otherwise only entries whose ParentFeedID
            /// equals the feed's FeedID are kept.
            /// </summary>
            public ISmartListEntry[] Filter(ISmartListEntry[] entries) {
                RssFeed feed = fListView.Feed;
                if (feed == null) return entries;
                ArrayList list = new ArrayList();
                foreach (ISmartListEntry entry in entries) {
                    if (((RssItem)entry).ParentFeedID == feed.FeedID) list.Add(entry);
                }
                return (ISmartListEntry[])list.ToArray(typeof(ISmartListEntry));
            }

            /// <summary>
            /// Returns true for entries to hide, the inverse of the test used in Filter.
            /// </summary>
            public bool IsFiltered(ISmartListEntry entry) {
                RssFeed feed = fListView.Feed;
                if (feed == null) return false;
                if (((RssItem)entry).ParentFeedID == feed.FeedID) return false;
                return true;
            }

            #endregion
        }
    }
}
