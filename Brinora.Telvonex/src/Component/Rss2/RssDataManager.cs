/*
 * Keeps RSS feeds, items, item contents, resources and resource contents in five synchronized
 * in-memory hashtables that mirror five tables in the application data store, and writes most
 * changes to both. Load must run first: it creates or opens the tables, then fills the caches
 * parent-first, because each later loader drops rows whose feed, item or resource is not already
 * cached. Each feed's NumOfItems and NumOfUnreadItems counters are kept by hand as items are
 * added, removed or loaded. Cascading removals go from resources to their item to its content, and
 * from items to their feed.
 */
using System;
using System.Collections;

using Brinora.Telvonex.Core;
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Logging;

namespace Brinora.Telvonex.Component.Rss2
{
	public class RssDataManager
	{
		/// <summary>
		/// Used only to report a failure inside Load.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(RssDataManager));
		
		/// <summary>
		/// Supplies MaxNumOfItemPerFeed for purging.
		/// </summary>
		private RssSetting	fSetting;

		#region Data

		/// <summary>
		/// Hashtable.Synchronized locks single calls only, so enumerating Values is not covered by
		/// the lock; several methods below copy Keys before looping. Feeds are keyed by FeedID.
		/// </summary>
		private Hashtable fFeeds = Hashtable.Synchronized(new Hashtable(20));
		/// <summary>
		/// Items are keyed by item.Key; feed counters are derived from this table.
		/// </summary>
		private Hashtable fItems = Hashtable.Synchronized(new Hashtable(200));
		/// <summary>
		/// Item contents share the key of the item they belong to.
		/// </summary>
		private Hashtable fItemContents = Hashtable.Synchronized(new Hashtable(200));
		/// <summary>
		/// Resources are keyed by resource.Key and linked to their item through ItemKey.
		/// </summary>
		private Hashtable fResources = Hashtable.Synchronized(new Hashtable(200));
		/// <summary>
		/// Resource contents share the key of their resource.
		/// </summary>
		private Hashtable fResourceContents = Hashtable.Synchronized(new Hashtable(200));

		#endregion //Data

		internal RssDataManager(RssSetting setting)
		{
			fSetting = setting;
		}

		/// <summary>
		/// Each table is created empty if missing, otherwise loaded, before any cache is filled.
		/// </summary>
		public void Load() {
			// create table if database does not have this table
			if (!MoApp.INST.DataStore.HasTable ("RSS_FEED"))
				MoApp.INST.DataStore.CreateTable ("RSS_FEED", typeof(RssFeed), Constants.FEED_DATA_COLUMNS, Constants.FEED_DATA_TYPES, Constants.FEED_KEYS);
			else
				MoApp.INST.DataStore.LoadTable ("RSS_FEED", typeof(RssFeed));

			if (!MoApp.INST.DataStore.HasTable ("RSS_ITEM"))
				MoApp.INST.DataStore.CreateTable ("RSS_ITEM", typeof(RssItem), Constants.ITEM_DATA_COLUMNS, Constants.ITEM_DATA_TYPES, Constants.ITEM_KEYS);
			else
				MoApp.INST.DataStore.LoadTable ("RSS_ITEM", typeof(RssItem));

			if (!MoApp.INST.DataStore.HasTable ("RSS_ITEM_CONTENT"))
				MoApp.INST.DataStore.CreateTable ("RSS_ITEM_CONTENT", typeof(RssItemContent), Constants.ITEM_CONTENT_DATA_COLUMNS, Constants.ITEM_CONTENT_DATA_TYPES, Constants.ITEM_CONTENT_KEYS);
			else
				MoApp.INST.DataStore.LoadTable ("RSS_ITEM_CONTENT", typeof(RssItemContent));

			if (!MoApp.INST.DataStore.HasTable ("RSS_RESOURCE"))
				MoApp.INST.DataStore.CreateTable ("RSS_RESOURCE", typeof(RssResource), Constants.RESOURCE_DATA_COLUMNS, Constants.RESOURCE_DATA_TYPES, Constants.RESOURCE_KEYS);
			else
				MoApp.INST.DataStore.LoadTable ("RSS_RESOURCE", typeof(RssResource));

			if (!MoApp.INST.DataStore.HasTable ("RSS_RESOURCE_CONTENT"))
				MoApp.INST.DataStore.CreateTable ("RSS_RESOURCE_CONTENT", typeof(RssResourceContent), Constants.RESOURCE_CONTENT_DATA_COLUMNS, Constants.RESOURCE_CONTENT_DATA_TYPES, Constants.RESOURCE_CONTENT_KEYS);
			else
				MoApp.INST.DataStore.LoadTable ("RSS_RESOURCE_CONTENT", typeof(RssResourceContent));

			// load into memory
			try {
				// The order matters: items need their feed cached, contents need their item,
				// resources need feed and item, and resource contents need resource and item. An
				// exception stops the remaining loaders and is only logged, so later caches stay
				// empty.
				LoadFeedsFromDB ();
				LoadItemsFromDB ();
				LoadItemContentsFromDB ();
				LoadResourcesFromDB ();
				LoadResourceContentsFromDB ();
			} catch (Exception e) {
				if (Logger.IsErrorEnabled) Logger.Error("error while loading", e); 
			}
		}

		#region Feed

		internal ICollection Feeds {
			get { return fFeeds.Values; }
		}

		/// <summary>
		/// A FeedID already cached is ignored. Counters are reset, then rebuilt from items still
		/// cached for that ID, which happens when the feed was dropped with RemoveFeed alone; for
		/// example three leftover items, one unviewed, give NumOfItems 3 and NumOfUnreadItems 1.
		/// </summary>
		internal void AddFeed(RssFeed feed) {
			if(!fFeeds.ContainsKey(feed.FeedID)) {
				feed.CategoryName = "__%MyC";
				feed.NumOfItems = feed.NumOfUnreadItems = 0;
				MoApp.INST.DataStore.Insert(feed);
				foreach(RssItem item in Items) {
					if(item.ParentFeedID == feed.FeedID) {
						feed.NumOfItems++;
						if(!item.Viewed) feed.NumOfUnreadItems++;
					}
				}
				fFeeds.Add(feed.FeedID, feed);
			}
		}

		/// <summary>
		/// Only the feed goes; its items, contents and resources remain in memory and in the store.
		/// </summary>
		public void RemoveFeed(RssFeed feed) {
			if(fFeeds.ContainsKey(feed.FeedID)) {
				fFeeds.Remove(feed.FeedID);
				MoApp.INST.DataStore.Delete(feed);
			}
		}

		public void RemoveFeedWithItems(long feedID) {
			if(fFeeds.ContainsKey(feedID)) {
				RemoveFeedWithItems(GetFeed(feedID));
			}
		}

		/// <summary>
		/// Items are removed while the feed is still cached, because RemoveResource skips any
		/// resource whose feed is unknown.
		/// </summary>
		public void RemoveFeedWithItems(RssFeed feed) {
			if(fFeeds.ContainsKey(feed.FeedID)) {
				RemoveFeedItems(feed);
				RemoveFeed(feed);
			}
		}

		/// <summary>
		/// Item rows stay, so on the next load they are skipped as orphans but not deleted.
		/// </summary>
		public void ClearFeeds() {
			fFeeds.Clear();
			MoApp.INST.DataStore.DeleteAll("RSS_FEED");
		}

		public void ClearFeedsWithItems() {
			fFeeds.Clear();
			fItems.Clear();
			fItemContents.Clear();
			fResources.Clear();
			fResourceContents.Clear();
			MoApp.INST.DataStore.DeleteAll("RSS_FEED");
			MoApp.INST.DataStore.DeleteAll("RSS_ITEM");
			MoApp.INST.DataStore.DeleteAll("RSS_ITEM_CONTENT");
			MoApp.INST.DataStore.DeleteAll("RSS_RESOURCE");
			MoApp.INST.DataStore.DeleteAll("RSS_RESOURCE_CONTENT");
		}

		public RssFeed GetFeed(long feedID) {
			if(fFeeds.ContainsKey(feedID))
				return (RssFeed)fFeeds[feedID];
			else
				return null;
		}

		public bool HasFeed(long feedID) {
			return fFeeds.ContainsKey(feedID);
		}

		/// <summary>
		/// Rows that are not RssFeed objects are skipped. Counters are not reset here;
		/// LoadItemsFromDB adds to them.
		/// </summary>
		public void LoadFeedsFromDB() {
			fFeeds.Clear();
			IEnumerator enu = MoApp.INST.DataStore.SelectAll("RSS_FEED");
			while(enu.MoveNext()) {
				RssFeed feed = (enu.Current as RssFeed);
				if (feed != null)
				{
					feed.CategoryName = "__%MyC";
					fFeeds.Add(feed.FeedID, feed);
				}
			}
		}

		/// <summary>
		/// Stops at the first unviewed item of any feed.
		/// </summary>
		internal bool HasUnreadItems() {
			foreach(RssItem item in Items) {
				if(!item.Viewed) return true;
			}
			return false;
		}

		#endregion //Feed
		#region Item

		/// <summary>
		/// Keys are copied first because RemoveItemWithContent removes entries from fItems during
		/// the loop.
		/// </summary>
		internal void RemoveFeedItems(RssFeed feed) {
			object[] allKeys = new Object[fItems.Count];
			fItems.Keys.CopyTo(allKeys, 0);
			foreach(object key in allKeys) {
				RssItem item = (RssItem)fItems[key];
				if(item.ParentFeedID == feed.FeedID) {
					RemoveItemWithContent(item);
				}
			}
		}

		/// <summary>
		/// Returns a new list, empty when the feed has no cached items.
		/// </summary>
		public ArrayList GetFeedItems(RssFeed feed) {
			ArrayList items = new ArrayList();
			object[] allKeys = new Object[fItems.Count];
			fItems.Keys.CopyTo(allKeys, 0);
			foreach(object key in allKeys) {
				RssItem item = (RssItem)fItems[key];
				if(item.ParentFeedID == feed.FeedID) items.Add(item);
			}
			return items;
		}

		internal ICollection Items {
			get { return fItems.Values; }
		}

		/// <summary>
		/// Only feeds with at least one item appear. For items in feeds 1, 1 and 2 the result is
		/// {1: 2, 2: 1}.
		/// </summary>
		internal Hashtable CalcNumOfItemsInFeeds() {
			Hashtable feedNumOfItemsPairs = new Hashtable(40);
			foreach(RssItem item in Items) {
				if(feedNumOfItemsPairs.ContainsKey(item.ParentFeedID)) {
					int numOfItems = ((int)feedNumOfItemsPairs[item.ParentFeedID]) + 1;
					feedNumOfItemsPairs.Remove(item.ParentFeedID);
					feedNumOfItemsPairs.Add(item.ParentFeedID, numOfItems);
				} else {
					feedNumOfItemsPairs.Add(item.ParentFeedID, 1);
				}
			}
			return feedNumOfItemsPairs;
		}

		/// <summary>
		/// A feed whose items are all viewed still appears, with 0. For feed 1 holding a viewed and
		/// then an unviewed item, the first adds 0 and the second raises it to 1.
		/// </summary>
		internal Hashtable CalcNumOfUnreadItemsInFeeds() {
			Hashtable feedNumOfUnreadItemsPairs = new Hashtable(40);
			foreach(RssItem item in Items) {
				if(feedNumOfUnreadItemsPairs.ContainsKey(item.ParentFeedID)) {
					if(!item.Viewed) {
						int numOfItems = ((int)feedNumOfUnreadItemsPairs[item.ParentFeedID]) + 1;
						feedNumOfUnreadItemsPairs.Remove(item.ParentFeedID);
						feedNumOfUnreadItemsPairs.Add(item.ParentFeedID, numOfItems);
					}
				} else {
					if(item.Viewed)
						feedNumOfUnreadItemsPairs.Add(item.ParentFeedID, 0);
					else
						feedNumOfUnreadItemsPairs.Add(item.ParentFeedID, 1);
				}
			}
			return feedNumOfUnreadItemsPairs;
		}

		/// <summary>
		/// Skipped when the feed is not cached or the key already exists; the store insert precedes
		/// the cache add.
		/// </summary>
		internal void AddItem(RssItem item) {
			if(HasFeed(item.ParentFeedID) && !fItems.ContainsKey(item.Key)) {
				MoApp.INST.DataStore.Insert(item);
				fItems.Add(item.Key, item);
				RssFeed feed = GetFeed(item.ParentFeedID);
				feed.NumOfItems++;
				if(!item.Viewed) feed.NumOfUnreadItems++;
			}
		}

		/// <summary>
		/// Counters are decremented only if the feed is still cached.
		/// </summary>
		internal void RemoveItem(RssItem item) {
			if(fItems.ContainsKey(item.Key)) {
				MoApp.INST.DataStore.Delete(item);
				fItems.Remove(item.Key);
				RssFeed feed = GetFeed(item.ParentFeedID);
				if(feed != null) {
					feed.NumOfItems--;
					if(!item.Viewed) {
						feed.NumOfUnreadItems--;
					}
				}
			}
		}

		/// <summary>
		/// GetResourcesOfItem returns a new list, so removing resources while looping is fine; the
		/// item is removed before its content.
		/// </summary>
		internal void RemoveItemWithContent(RssItem item) {
			if(fItems.ContainsKey(item.Key)) {
				// its resources go too, or the item fetched again could not list them
				foreach(RssResource resource in GetResourcesOfItem(item)) RemoveResourceWithContent(resource);
				RemoveItem(item);
				RemoveItemContent(item);
			}
		}

		/// <summary>
		/// Item contents and resources stay in memory and in the store.
		/// </summary>
		internal void ClearItems() {
			foreach(RssFeed feed in Feeds) {
				feed.NumOfUnreadItems = 0;
				feed.NumOfItems = 0;
			}
			fItems.Clear();
			MoApp.INST.DataStore.DeleteAll("RSS_ITEM");
		}

		/// <summary>
		/// A limit of 0 means no limit. Items are removed in hashtable order, not by age, until
		/// RemoveItem brings NumOfItems down to the limit; with a limit of 10 and 13 items, the
		/// first three matching items visited go.
		/// </summary>
		internal void PurgeRedundantItemsForAllFeeds() {
			if(fSetting.MaxNumOfItemPerFeed == 0) return;
			foreach(RssFeed feed in Feeds) {
				// Keys are copied again per feed because earlier removals changed fItems.
				object[] allKeys = new Object[fItems.Count];
				fItems.Keys.CopyTo(allKeys, 0);
				foreach(object key in allKeys) {
					RssItem item = (RssItem)fItems[key];
					if(item.ParentFeedID == feed.FeedID && feed.NumOfItems > fSetting.MaxNumOfItemPerFeed)
						RemoveItemWithContent(item);
				}
			}
		}

		internal RssItem GetItem(object key) {
			if(fItems.ContainsKey(key))
				return (RssItem)fItems[key];
			else
				return null;
		}

		internal bool HasItem(object key) {
			return fItems.ContainsKey(key);
		}

		/// <summary>
		/// Items whose feed is not cached are skipped but left in the store.
		/// </summary>
		internal void LoadItemsFromDB() {
			fItems.Clear();
			IEnumerator enu = MoApp.INST.DataStore.SelectAll("RSS_ITEM");
			while(enu.MoveNext()) {
				RssItem item = (enu.Current as RssItem);
				if (item != null)
				{
					RssFeed feed;
					if((feed = GetFeed(item.ParentFeedID)) != null) {
						feed.NumOfItems++;
						if(!item.Viewed) feed.NumOfUnreadItems++;
						fItems.Add(item.Key, item);
					}
				}
			}
		}

		#endregion //Item
		#region ItemContent

		internal ICollection ItemContents {
			get { return fItemContents.Values; }
		}

		/// <summary>
		/// The cache entry is removed by item key, but the store row is deleted through
		/// item.Content, so a missing reference leaves the row.
		/// </summary>
		internal void RemoveItemContent(RssItem item) {
			if(fItemContents.ContainsKey(item.Key)) {
				fItemContents.Remove(item.Key);
				if (item.Content != null)
					MoApp.INST.DataStore.Delete(item.Content);
			}
		}

		/// <summary>
		/// Returns false when no cached item has the content's key. Existing content is removed
		/// from cache and store first, so each item keeps one content. Unlike loading, this does
		/// not mark the item viewed.
		/// </summary>
		internal bool AddContent(RssItemContent content) {
			RssItem item = GetItem(content.Key);
			if(item != null) {
				if (item.Content != null) RemoveContent(item.Content);
				item.Content = content;
				fItemContents.Add(content.Key, content);
				MoApp.INST.DataStore.Insert(content);
				return true;
			} else
				return false;
		}

		internal void RemoveContent(RssItemContent content) {
			if(HasContent(content.Key)) {
				fItemContents.Remove(content.Key);
				MoApp.INST.DataStore.Delete(content);
			}
		}

		internal bool HasContent(object key) {
			return fItemContents.ContainsKey(key);
		}

		internal RssItemContent GetContent(object key) {
			if(HasContent(key))
				return (RssItemContent)fItemContents[key];
			else
				return null;
		}

		/// <summary>
		/// An item with stored content is marked viewed and its feed's unread count drops by one,
		/// so after a load it counts as read. Rows with no cached item or feed are skipped.
		/// </summary>
		internal void LoadItemContentsFromDB() {
			fItemContents.Clear();
			IEnumerator enu = MoApp.INST.DataStore.SelectAll("RSS_ITEM_CONTENT");
			while(enu.MoveNext()) 
			{
				RssItemContent content = (enu.Current as RssItemContent);
				if (content != null)
				{
					RssItem item = GetItem(content.Key);
					if(item != null) 
					{
						RssFeed feed = GetFeed(item.ParentFeedID);
						if(feed != null) 
						{
							fItemContents.Add(content.Key, content);
							item.Content = content;
							if(!item.Viewed) {
								feed.NumOfUnreadItems--;
								item.Viewed = true;
							}
						}
					}
				}
			}
		}

		#endregion //ItemContent
		#region Resource

		internal ICollection Resources {
			get { return fResources.Values; }
		}

		/// <summary>
		/// Requires the feed and item to be cached and the key to be new; the resource is also
		/// attached to its item.
		/// </summary>
		internal void AddResource(RssResource resource) {
			if(HasFeed(resource.ParentFeedID) && HasItem(resource.ItemKey) && !fResources.ContainsKey(resource.Key)) {
				MoApp.INST.DataStore.Insert(resource);
				fResources.Add(resource.Key, resource);
				RssItem item = GetItem(resource.ItemKey);
				item.AddResource(resource);
			}
		}

		/// <summary>
		/// All three conditions must hold, so a resource whose feed or item is already gone stays
		/// cached.
		/// </summary>
		internal void RemoveResource(RssResource resource) {
			if(HasFeed(resource.ParentFeedID) && HasItem(resource.ItemKey) && fResources.ContainsKey(resource.Key)) {
				MoApp.INST.DataStore.Delete(resource);
				fResources.Remove(resource.Key);
				RssItem item = GetItem(resource.ItemKey);
				item.RemoveResource(resource);
			}
		}

		internal void RemoveResourceWithContent(RssResource resource) {
			if(fResources.ContainsKey(resource.Key)) {
				RemoveResource(resource);
				RemoveResourceContent(resource);
			}
		}

		/// <summary>
		/// Detaches each resource from its cached item; resource contents are left untouched.
		/// </summary>
		internal void ClearResources() {
			foreach(RssResource resource in fResources.Values) {
				if(HasItem(resource.ItemKey)) {
					RssItem item = GetItem(resource.ItemKey);
					item.RemoveResource(resource);
				}
			}
			fResources.Clear();
			MoApp.INST.DataStore.DeleteAll("RSS_RESOURCE");
		}

		internal RssResource GetResource(object key) {
			if(fResources.ContainsKey(key))
				return (RssResource)fResources[key];
			else
				return null;
		}

		/// <summary>
		/// Matches on ItemID and ParentFeedID rather than ItemKey, scanning every cached resource.
		/// </summary>
		internal ArrayList GetResourcesOfItem(RssItem item) {
			ArrayList resources = new ArrayList();
			foreach(RssResource resource in fResources.Values) {
				if(resource.ItemID == item.ItemID && resource.ParentFeedID == item.ParentFeedID)
					resources.Add(resource);
			}
			return resources;
		}

		internal bool HasResource(object key) {
			return fResources.ContainsKey(key);
		}

		/// <summary>
		/// Needs feeds and items already loaded, or every resource is skipped.
		/// </summary>
		internal void LoadResourcesFromDB() {
			fResources.Clear();
			IEnumerator enu = MoApp.INST.DataStore.SelectAll("RSS_RESOURCE");
			while(enu.MoveNext()) {
				RssResource resource = (enu.Current as RssResource);
				if (resource != null)
				{
					if(HasFeed(resource.ParentFeedID) && HasItem(resource.ItemKey)) {
						fResources.Add(resource.Key, resource);
						RssItem item = GetItem(resource.ItemKey);
						item.AddResource(resource);
					}
				}
			}
		}

		#endregion //Resource
		#region ResourceContent

		internal ICollection ResourceContents {
			get { return fResourceContents.Values; }
		}

		/// <summary>
		/// Like RemoveItemContent, the store row is deleted through resource.Content.
		/// </summary>
		internal void RemoveResourceContent(RssResource resource) {
			if(fResourceContents.ContainsKey(resource.Key)) {
				fResourceContents.Remove(resource.Key);
				if (resource.Content != null)
					MoApp.INST.DataStore.Delete(resource.Content);
			}
		}

		/// <summary>
		/// Content can arrive in pieces: the first call for a key inserts it, and later calls
		/// append to the existing object and update its row. Returns false when the resource is not
		/// cached.
		/// </summary>
		internal bool AddResourceContent(RssResourceContent content) {
			RssResource resource = GetResource(content.Key);
			if(resource != null) {
				if (resource.Content == null) {
					resource.Content = content;
					fResourceContents.Add(content.Key, content);
					MoApp.INST.DataStore.Insert(content);
				} else {
					resource.Content.AppendContent(content);
					MoApp.INST.DataStore.Update(resource.Content);
				}
				return true;
			} else
				return false;
		}

		internal bool HasResourceContent(object key) {
			return fResourceContents.ContainsKey(key);
		}

		internal RssResourceContent GetResourceContent(object key) {
			if(HasResourceContent(key))
				return (RssResourceContent)fResourceContents[key];
			else
				return null;
		}

		/// <summary>
		/// Rows are skipped when their resource, or that resource's item, is not cached.
		/// </summary>
		internal void LoadResourceContentsFromDB() {
			fResourceContents.Clear();
			IEnumerator enu = MoApp.INST.DataStore.SelectAll("RSS_RESOURCE_CONTENT");
			while(enu.MoveNext()) 
			{
				RssResourceContent content = (enu.Current as RssResourceContent);
				if (content != null)
				{		
					RssResource resource = GetResource(content.Key);			
					if(resource != null) 
					{
						RssItem item = GetItem(resource.ItemKey);
						if(item != null) 
						{
							fResourceContents.Add(content.Key, content);
							resource.Content = content;	
						}
					}
				}
			}
		}

		#endregion //ResourceContent

	}
}
