/*
 * The feeds of the server's categories, their items and item contents, held in memory only: one table of
 * categories per language, and the feeds, items and contents seen while browsing them.
 */
using System.Collections;

namespace Brinora.Telvonex.Component.Rss2
{
	public class RssCategoryDataManager
	{
		private Hashtable fCategories = new Hashtable();
		private Hashtable fFeeds = Hashtable.Synchronized(new Hashtable());
		private Hashtable fItems = Hashtable.Synchronized(new Hashtable());
		private Hashtable fContents = Hashtable.Synchronized(new Hashtable());

		internal ICollection Feeds
		{
			get { return fFeeds.Values; }
		}

		internal ICollection Items
		{
			get { return fItems.Values; }
		}

		// The same table for a language each time: its Values are the live input of the category list.
		public Hashtable GetCategoriesForLang(Language lang)
		{
			lock (fCategories)
			{
				if (!fCategories.ContainsKey(lang))
					fCategories.Add(lang, Hashtable.Synchronized(new Hashtable()));
				return (Hashtable)fCategories[lang];
			}
		}

		public void AddCategory(Language lang, RssCategory category)
		{
			GetCategoriesForLang(lang)[category.ID] = category;
		}

		public bool HasFeed(long feedID)
		{
			return fFeeds.ContainsKey(feedID);
		}

		public void AddFeed(RssFeed feed)
		{
			if (!fFeeds.ContainsKey(feed.FeedID))
				fFeeds.Add(feed.FeedID, feed);
		}

		public RssFeed GetFeed(long feedID)
		{
			return (RssFeed)fFeeds[feedID];
		}

		public bool HasItem(object key)
		{
			return fItems.ContainsKey(key);
		}

		// A refreshed list brings items already held: those are skipped.
		public void AddItem(RssItem item)
		{
			if (fItems.ContainsKey(item.Key))
				return;
			fItems.Add(item.Key, item);
			RssFeed feed = GetFeed(item.ParentFeedID);
			if (feed != null)
			{
				feed.NumOfItems++;
				if (!item.Viewed) feed.NumOfUnreadItems++;
			}
		}

		public bool HasContent(object key)
		{
			return fContents.ContainsKey(key);
		}

		public RssItemContent GetContent(object key)
		{
			return (RssItemContent)fContents[key];
		}

		public void AddContent(RssItemContent content)
		{
			fContents[content.Key] = content;
			RssItem item = (RssItem)fItems[content.Key];
			if (item != null)
				item.Content = content;
		}
	}
}
