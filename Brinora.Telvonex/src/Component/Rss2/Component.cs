/*
 * Runs the RSS module of the app. It turns packets from the communicator into RssPacket objects,
 * sends each to a handler by Action, and has those handlers update two stores: subscribed feeds
 * live in fRssDataManager, and feeds browsed by category live in fCategoryDataManager. Each
 * request goes out through SendRequest with an optional progress box and reply parameter, both
 * kept under the message ID. A reply handler reads them back with HasRequestMsgBox,
 * GetRequestMsgBox and GetReplyParam to decide what to do and which box to close. Load must run
 * before anything that touches fCategories, and "update all" works by passing a Queue of feeds
 * from one reply to the next request.
 */
using System.Collections;
using System.Drawing;
using System.Text;
using System.Runtime.CompilerServices;


using Brinora.Telvonex.Net;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Rss2
{
	/// <summary>
	/// The component starts as INACCESSIBLE and can only be opened (CanOpen) once Load has moved it
	/// to NORMAL.
	/// </summary>
	public class Component : AbstractPacketProcessor, IComponent, ICommunicatorStatusListener, ISmartIndicatorProvider
	{
		/// <summary>
		/// Shared by every instance and handed to the base class through ChildLogger, so base-class
		/// errors are logged under this type.
		/// </summary>
		private static readonly Brinora.Telvonex.Logging.ILog Logger = Brinora.Telvonex.Logging.LogManager.GetLogger(typeof(Component));

		#region 字段

		/// <summary>
		/// Changed only by the constructor and ChangeStatus, so PreviewChanged fires only when the
		/// value really changes; it drives CanOpen and PopulatePreview.
		/// </summary>
		private ComponentStatus								fStatus;
		private RssSetting										fSetting;
		private FeedlListView									fMyFeedListView;
		private CategoryListView							fCategoryListView;
		private ItemListView									fItemListView;
		/// <summary>
		/// A second ItemListView bound to the category manager's items, so items of browsed feeds
		/// never mix with items of subscribed feeds.
		/// </summary>
		private ItemListView									fCategoryFeedItemListView;
		private ItemContentView								fItemContentView;
		private CategoryFeedListView						fCategoryFeedListView;
		private CategoryLangListView						fLangListView;
		private RssDataManager								fRssDataManager;
		/// <summary>
		/// Holds categories, feeds, items and contents reached by browsing; this is separate from
		/// the subscriptions in fRssDataManager.
		/// </summary>
		private RssCategoryDataManager				fCategoryDataManager;
		/// <summary>
		/// Null until Load creates its two entries; index 0 is "my channels", whose AddInfo shows
		/// the subscription count.
		/// </summary>
		private RssMainViewCategory[]					fCategories;
		private RssMainView										fRssMainView;
		/// <summary>
		/// Backing delegates for the synchronized event accessors; they are raised by
		/// OnPreviewChanged and OnIndicatorChanged.
		/// </summary>
		private ComponentChangedHandler				_previewChanged;
		private SmartIndicatorChangedHandler	_indChanged;

		#endregion
		#region properties


		public RssSetting Setting
		{
			get
			{
				return fSetting;
			}
		}


		/// <summary>
		/// A value of 0 means no limit: every add site checks "MaxNumOfItemPerFeed == 0 ||" before
		/// the count.
		/// </summary>
		public int MaxNumOfItemPerFeed
		{
			get
			{
				return fSetting.MaxNumOfItemPerFeed;
			}

			set
			{
				// Old items are purged only when the limit becomes stricter. From 20 to 10 purges;
				// from 10 to 20 does not; from 0 (unlimited) to 10 purges; setting 0 never purges.
				int lastMax = fSetting.MaxNumOfItemPerFeed;
				fSetting.MaxNumOfItemPerFeed = value;
        // The value is written to the registry before any purge, so it persists even if the purge
        // throws.
        fSetting.StoreToRegistry();
				if (value > 0 && (lastMax>value || lastMax==0))
				{
					fRssDataManager.PurgeRedundantItemsForAllFeeds();
					fItemListView.Update();
					fItemListView.Invalidate();
				}
			}
		}


	/// <summary>
	/// OnUpdateFeedRecved reads this flag to decide whether a feed update announced by the server
	/// fetches new items straight away.
	/// </summary>
	public bool Pushable
	{
		get
		{
			return fSetting.Pushable;
		}

		set
		{
			fSetting.Pushable = value;
			fSetting.StoreToRegistry();
		}
	}


		public RssDataManager DataManager
		{
			get
			{
				return fRssDataManager;
			}
		}



		/// <summary>
		/// 领域
		/// </summary>
		private CategoryLangListView LangListView
		{
			get
			{
				// The view is built on first use. Its entries are always in the order ALL,
				// ENGLISH, CHINESE.
				if (fLangListView == null)
				{
					fLangListView = new CategoryLangListView(this);
					ArrayList input = new ArrayList();
					input.Add(new SimpleListViewEntry(StringResources.INST.Get("ALL")));
					input.Add(new SimpleListViewEntry(StringResources.INST.Get("ENGLISH")));
					input.Add(new SimpleListViewEntry(StringResources.INST.Get("CHINESE")));
					fLangListView.Input = input;
				}
				return fLangListView;
			}
		}




		/// <summary>
		/// 我的频道
		/// </summary>
		private FeedlListView MyFeedListView
		{
			get
			{
				return fMyFeedListView;
			}

			set
			{
				fMyFeedListView = value;
			}
		}

		/// <summary>
		/// 频道当中的分类
		/// </summary>
		private CategoryListView CategoryListView
		{
			get
			{
				return fCategoryListView;
			}

			set
			{
				fCategoryListView = value;
			}
		}




		/// <summary>
		/// 频道下文章列表显示
		/// </summary>
		private ItemListView ItemListView
		{
			get
			{
				return fItemListView;
			}

			set
			{
				fItemListView = value;
			}
		}

		private ItemListView CategoryFeedItemListView
		{
			get
			{
				return fCategoryFeedItemListView;
			}

			set
			{
				fCategoryFeedItemListView = value;
			}
		}


		/// <summary>
		/// 文章内容显示
		/// </summary>
		private ItemContentView ItemContentView
		{
			get
			{
				return fItemContentView;
			}

			set
			{
				fItemContentView = value;
			}
		}




		#endregion
		#region init and clean up
		protected override Brinora.Telvonex.Logging.ILog ChildLogger
		{
			get
			{
				return Logger;
			}
		}
		public Component()
		{

			// The data managers are created before the views so each view's Input can bind to the
			// managers' live collections.
			fSetting = new RssSetting();
			fRssDataManager = new RssDataManager(fSetting);

			fItemContentView = new ItemContentView(this);

			fMyFeedListView = new FeedlListView(this);
			fMyFeedListView.Input = fRssDataManager.Feeds;
			fItemListView = new ItemListView(this);
			fItemListView.Input = fRssDataManager.Items;

			fCategoryDataManager = new RssCategoryDataManager();
			fCategoryListView = new CategoryListView(this);
			fCategoryFeedListView = new CategoryFeedListView(this);
			fCategoryFeedListView.Input = fCategoryDataManager.Feeds;
			fCategoryFeedItemListView = new ItemListView(this);
			fCategoryFeedItemListView.Input = fCategoryDataManager.Items;

			fRssMainView = new RssMainView(this);
			// The component stays unopenable until Load runs.
			fStatus = ComponentStatus.INACCESSIBLE;
		}
		#endregion

		#region 重载 communicator 的方法
		/// <summary>
		/// 实现Communicator Processor的方法,让Communicator识别此packet的去向
		/// 在 communicator 初始化的时候调用
		/// </summary>
		/// <returns>此packet的配套处理方法相关的信息</returns>
		public override RouteInfo[] GetPacketsRouteInfo()
		{
			// The communicator uses this table to route RSS packets to this processor.
			return Constants.PACKETS_ROUTE_INFO;
		}

		/// <summary>
		///在 communicator 中嵌入的收包方法
		/// </summary>
		/// <param name="netPacket"> Brinora.Telvonex.Net 收到的包</param>
		protected override void DoProcessPacket(Brinora.Telvonex.Net.IPacket netPacket, string messageID)
		{
			// Declared outside the try so the catch can log the packet's Action and RefAction when
			// decoding succeeded but a handler threw.
			RssPacket packet = null;
			try
			{
				packet = RssPacket.FromByte(netPacket.Payload);
				switch (packet.Action)
				{
					case Action.FEEDS:
						// FEEDS replies are told apart by the action they answer. Any RefAction
						// other than the three listed counts as a server-side feed update.
						switch (packet.RefAction)
						{
							case Action.LIST_CATE_FEED:
								OnCategoryFeedRecved(messageID, packet);
								break;
							case Action.SUBSCRIBE:
								OnAddFeedRecved(messageID, packet);
								break;
							case Action.LIST_FEEDS:
								OnMyFeedsRecved(messageID, packet);
								break;
							default:
								OnUpdateFeedRecved(messageID, packet);
								break;
						}
						break;
					case Action.FEEDS_INFO:
						OnFeedsInfoRecved(messageID, packet);
						break;
					case Action.CATEGORIES:
						OnCategoriesRecved(messageID, packet);
						break;
					case Action.ITEMS:
						// The reply parameter tells who asked. The feed's CategoryName comes from
						// RequestListFeedItem or RequestListNewItems, and a Queue comes from
						// UpdateNextFeed. The cast to object makes this a reference comparison, so
						// a feed takes the my-feed path only when its CategoryName is the same
						// string instance as Constants.CATEGORY_MY_FEED.
						if (GetReplyParam(messageID) == (object)Constants.CATEGORY_MY_FEED)
						{
							OnMyFeedItemsRecved(messageID, packet);
						}
						else if (GetReplyParam(messageID) is Queue)
						{
							OnUpdateAllItemsRecved(messageID, packet);
						}
						else
						{
							OnCategoryFeedItemsRecved(messageID, packet);
						}
						break;
					case Action.BODY:
						OnBodyRecved(messageID, packet);
						break;
					case Action.ERROR:
						OnErrorRecved(messageID, packet);
						break;
					case Action.DELETED:
						OnDeleteRecved(messageID, packet);
						break;
					case Action.RESOURCES:
						OnResourcesRecved(messageID, packet);
						break;
					case Action.RESOURCE:
						OnResourceContentRecved(messageID, packet);
						break;
					// PUSH packets are accepted and ignored.
					case Action.PUSH:
						break;
				}
			}
			catch(System.Exception e)
			{
				// Any exception from decoding or a handler stops here and is logged, so it never
				// reaches the communicator.
				if(Logger.IsErrorEnabled)
				{
					if (packet == null)
						Logger.Error("Error while Processing RSS packet, packet = null", e);
					else
						Logger.Error("Error while Processing RSS packet, Action: " + packet.Action.ToString() + " Ref act: " + packet.RefAction.ToString() + " Content count: " + packet.Content.Count, e);
				}
			}
		}
		#endregion

		#region 界面入口
		public void OpenCategoryLangView()
		{
			LangListView.Show();
		}

		public void OpenCategoryView(Language lang)
		{
			// Lang is set before the view is shown because OnCategoriesRecved files incoming
			// categories under fCategoryListView.Lang.
			fCategoryListView.Lang = lang;
			fCategoryListView.Input = fCategoryDataManager.GetCategoriesForLang(lang).Values;
			fCategoryListView.Show();
		}

		public void OpenMyFeedView()
		{
      if (fMyFeedListView != null)
			  fMyFeedListView.Show();
		}

		public void OpenRssMainView()
		{
      if (fRssMainView != null)
			  fRssMainView.Show();
		}

		public void OpenCategoryFeedView(RssCategory category)
		{
			// OnCategoryFeedRecved tags newly received feeds with this category's Name.
			fCategoryFeedListView.Category = category;
			fCategoryFeedListView.Show();
		}

		public void OpenItemListView(RssFeed feed)
		{
			// The feed's category tag picks the list: subscribed feeds use fItemListView, and
			// browsed ones use fCategoryFeedItemListView.
			if (feed.CategoryName == Constants.CATEGORY_MY_FEED)
			{
				fItemListView.Feed = feed;

				fItemListView.Show();
			}
			else
			{
				fCategoryFeedItemListView.Feed = feed;
				fCategoryFeedItemListView.Show();
			}
		}



		/// <summary>
		/// Picks the store from whether the item's parent feed is subscribed. It attaches cached
		/// content from that store, swapping item.Content only when it is a different instance. It
		/// marks the item read only when content is present, and raises PreviewChanged only for
		/// subscribed items, since the preview lists only fRssDataManager items.
		/// </summary>
		public void OpenItemContentView(RssItem item)
		{

			RssItemContent tmpContent;
			// 设置item已读
			if (fRssDataManager.HasFeed(item.ParentFeedID))
			{
				if (fRssDataManager.HasItem(item.Key) && fRssDataManager.HasContent(item.Key))
				{
					tmpContent = fRssDataManager.GetContent(item.Key);
					if ((object)item.Content != (object)tmpContent)
						item.Content = tmpContent;
				}
				if (item.Content != null && !item.Viewed)
				{
					SetViewed(item);
					OnPreviewChanged();
				}
			}
			else
			{
				if (fCategoryDataManager.HasItem(item.Key) && fCategoryDataManager.HasContent(item.Key))
				{
					tmpContent = fCategoryDataManager.GetContent(item.Key);
					if ((object)item.Content != (object)tmpContent)
						item.Content = tmpContent;
				}
				if (item.Content != null && !item.Viewed)
				{
					SetViewed(item);
				}
			}

			ItemContentView.Item = item;
			ItemContentView.Show();
		}

		public void OpenNewFeedEditorView()
		{
			new NewFeedEditorView(this).Show();
		}
		#endregion

		#region 进度条
		/// <summary>
		/// Each helper builds a new progress box. SendRequest keeps it under the message ID, and
		/// the reply handler later closes it with GetRequestMsgBox.
		/// </summary>
		private SmartMsgBox GetListFeedDlg()
		{
			return SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING_RSS_CHANNELS"));
		}

		private SmartMsgBox GetLoadCategoryDlg()
		{
			return SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING_RSS_CATEGORIES"));
		}

		private SmartMsgBox GetListItemDlg()
		{
			return SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING_RSS_ITEMS"));
		}

		private SmartMsgBox GetLoadItemContentDlg()
		{
			return SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING_CONTENT"));
		}

		private SmartMsgBox GetLoadResourceDlg()
		{
			return SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING_RESOURCE"));
		}

		private SmartMsgBox GetAddFeedDlg(string url)
		{
			return SmartProgressMsgBox.Progress(StringResources.INST.Get("SUBSCRIBING_TO") + " " + url);
		}

		private SmartMsgBox GetDelDlg()
		{
			return SmartProgressMsgBox.Progress(StringResources.INST.Get("DELETING"));
		}


		#endregion

		#region 请求
		/// <summary>
		/// Sent with no progress box, so OnMyFeedsRecved takes its silent branch: it does not tag
		/// feeds as my-feed and shows no dialogs.
		/// </summary>
		public void RequestListFeedSilent()
		{
			SendRequest(new RssPacket(Action.LIST_FEEDS));
		}


		public void RequestListFeeds()
		{
			SendRequest(new RssPacket(Action.LIST_FEEDS), GetListFeedDlg());
		}


		/// <summary>
		/// 取得fead的详细信息,内容:需要采用全文
		/// </summary>
		/// <param name="feedList"></param>
		public void RequestFetchFeedsInfo(IList feedList)
		{
			// The reply is a flat list of feed ID and flag pairs, handled by OnFeedsInfoRecved; no
			// box is attached, so nothing is shown.
			SendRequest(new RssPacket(Action.FEEDS_INFO, feedList));
		}

		public void RequestListCategories(Language lang)
		{
			SendRequest(new RssPacket(Action.CATEGORIES, lang), GetLoadCategoryDlg());
		}

		public void RequstListCategoryFeed(RssCategory category, int iOffset, int iNumberOfFeed)
		{
			SendRequest(new RssPacket(Action.LIST_CATE_FEED, category, iOffset, iNumberOfFeed), GetListFeedDlg());
		}

		/// <summary>
		/// The feed's CategoryName is passed as the reply parameter; DoProcessPacket uses it to
		/// choose the my-feed or category handler.
		/// </summary>
		public void RequestListFeedItem(RssFeed feed, int iNumberOfItem)
		{
			SendRequest(new RssPacket(Action.ITEMS, feed, 0, iNumberOfItem, 0),
				Constants.ROUTE_INFO_DATA, GetListItemDlg(), feed.CategoryName);
		}

		/// <summary>
		/// Asks for up to MaxNumOfItemPerFeed items; when the limit is 0, the count sent in the
		/// packet is also 0.
		/// </summary>
		public void RequestListNewItems(RssFeed feed)
		{
			SendRequest(new RssPacket(Action.ITEMS, feed, 0, MaxNumOfItemPerFeed, 0),
				Constants.ROUTE_INFO_DATA, GetListItemDlg(), feed.CategoryName);
		}

		public void RequestGetItemFullText(RssItem item)
		{
			// FETCH_BODY as the reply parameter makes OnBodyRecved mark the content as full text;
			// RequestGetItemOrg passes FETCH_ORG_BODY, so its content is not marked.
			SendRequest(new RssPacket(Action.BODY, item, 0, 0),
				Constants.ROUTE_INFO_DATA, GetLoadItemContentDlg(), Action.FETCH_BODY);
		}
		public void RequestGetItemOrg(RssItem item)
		{
			SendRequest(new RssPacket(Action.SEARCH_BODY, item, 0, 0),
				Constants.ROUTE_INFO_DATA, GetLoadItemContentDlg(), Action.FETCH_ORG_BODY);
		}

		public void RequestListResources(RssItem item)
		{
			// No box is attached; OnResourcesRecved stores the list and refreshes the content
			// view's menu.
			SendRequest(new RssPacket(Action.RESOURCES, item),
				Constants.ROUTE_INFO_DATA);
		}

		public void RequestGetPicture(RssResource res, SmartMsgBox msxBox)
		{
			// The caller supplies the box, which is closed in OnResourceContentRecved when the
			// resource arrives.
			SendRequest(new RssPacket(Action.RESOURCE2, res, (short)240, (short)240),
				Constants.ROUTE_INFO_DATA, msxBox);
		}

		public void RequestGetResource(RssResource res, SmartMsgBox msxBox)
		{
			SendRequest(new RssPacket(Action.RESOURCE, res, 0, 0),
				Constants.ROUTE_INFO_DATA, msxBox);
		}

		/// <summary>
		/// 删除Rss Feed
		/// </summary>
		/// <param name="feeds"></param>
		public void RequestDeleleFeeds(RssFeed[] feeds)
		{
			// Feeds and their items are removed locally before the request is sent, without
			// waiting for a reply; OnDeleteRecved removes them again by ID.
			RssPacket packet = new RssPacket(Action.DELETE);
			for (int i = 0; i < feeds.Length; i++)
			{
				packet.Content.Add(feeds[i].FeedID);
				fRssDataManager.RemoveFeedWithItems(feeds[i]);
			}
			SendRequest(packet);
			fMyFeedListView.Update();
			fMyFeedListView.Invalidate();
			OnPreviewChanged();
		}

		public void RequestAddFeed(string url)
		{
			SendRequest(new RssPacket(Action.SUBSCRIBE, url), GetAddFeedDlg(url));
		}

		public void RequestAddFeed(RssFeed feed)
		{
			RequestAddFeed(feed.URL);
		}

		public void RequestUpdateAllFeed()
		{
			Queue updateFeedQueue = new Queue();
			// The subscribed feeds are copied under the list's SyncRoot lock so enumeration does
			// not race other changes to Feeds.
			lock (fRssDataManager.Feeds.SyncRoot)
			{
				foreach (RssFeed feed in fRssDataManager.Feeds)
				{
					updateFeedQueue.Enqueue(feed);
				}
			}
			UpdateNextFeed(updateFeedQueue, null);
		}

		/// <summary>
		/// Sends one ITEMS request at a time and passes the queue as the reply parameter; each
		/// reply in OnUpdateAllItemsRecved calls back here. With 3 feeds, the first call creates
		/// the box for feed 1, each reply reuses that box for the next feed, and the fourth call
		/// finds the queue empty and closes the box.
		/// </summary>
		private void UpdateNextFeed(Queue feedsQueue, SmartMsgBox updatePrgMsgBox)
		{
			// The chain also stops once the user has cancelled the shared box.
			if (feedsQueue.Count > 0 && (updatePrgMsgBox == null || updatePrgMsgBox.Result != SmartMsgBoxStyle.CANCEL))
			{
				RssFeed nextFeed = (RssFeed)feedsQueue.Dequeue();

				StringBuilder InfoBuilder = new StringBuilder(StringResources.INST.Get("UPDATING"));
				InfoBuilder.Append(Constants.RETURN).Append("-").Append(Constants.RETURN);
				InfoBuilder.Append(nextFeed.Title);

				if (updatePrgMsgBox == null)
				{
					updatePrgMsgBox = SmartProgressMsgBox.Progress(InfoBuilder.ToString());
				}
				else
				{
					updatePrgMsgBox.Text = InfoBuilder.ToString();
				}


				SendRequest(new RssPacket(Action.ITEMS, nextFeed, 0, MaxNumOfItemPerFeed, 0),
					Constants.ROUTE_INFO_DATA, updatePrgMsgBox, feedsQueue);
			}
			else
			{
				if (updatePrgMsgBox != null)
				{
					updatePrgMsgBox.Close();
				}
			}

		}
		#endregion

		#region Api 回调
		private void OnCategoriesRecved(string msgID, RssPacket packet)
		{
			// Only replies that still have a pending box are applied. Categories are stored under
			// the language currently set on fCategoryListView, and a cancel stops adding the rest.
			if (HasRequestMsgBox(msgID))
			{
				SimpleProgressProvider spp = new SimpleProgressProvider(packet.Content.Count - 2);
				SmartProgressMsgBox loadFeedMsgBox = SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING_RSS_CATEGORIES"), spp);
				loadFeedMsgBox.Show();
				// The request box closes only after the progress box is shown, so some box is
				// always on screen.
				GetRequestMsgBox(msgID).Close();
				foreach (RssCategory category in packet.Content)
				{
					if (loadFeedMsgBox.Result == SmartMsgBoxStyle.CANCEL) {
						break;
					}
					fCategoryDataManager.AddCategory(fCategoryListView.Lang, category);
					spp.IncreCurStep();
				}
				loadFeedMsgBox.Close();
				fCategoryListView.Refresh();
			}
		}

		private void OnMyFeedsRecved(string msgID, RssPacket packet)
		{
			// The server list is authoritative: local feeds missing from it are removed with their
			// items, matched through the list's Contains. Feeds with unknown IDs are then added,
			// and the whole list is followed up with a FEEDS_INFO request.
			IList feedList = packet.Content;
			// The copy is taken because RemoveFeedWithItems changes Feeds while the loop runs.
			RssFeed[] oldFeeds = new RssFeed[fRssDataManager.Feeds.Count];
			fRssDataManager.Feeds.CopyTo(oldFeeds, 0);
			for (int i = 0; i < oldFeeds.Length; i++)
			{
				if (!feedList.Contains(oldFeeds[i]))
				{
					fRssDataManager.RemoveFeedWithItems(oldFeeds[i].FeedID);
				}
			}

			if (HasRequestMsgBox(msgID))
			{
				if (packet.Content.Count > 0)
				{
					SimpleProgressProvider spp = new SimpleProgressProvider(packet.Content.Count);
					SmartProgressMsgBox loadFeedMsgBox = SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING_RSS_CHANNELS"), spp);
					loadFeedMsgBox.Show();

					GetRequestMsgBox(msgID).Close();
					foreach (object o in packet.Content)
					{
						RssFeed feed = (RssFeed)o;
						if (loadFeedMsgBox.Result == SmartMsgBoxStyle.CANCEL)
						{
							break;
						}
						// The tag goes onto the received object, but that object is kept only if
						// its ID is new; a feed that already exists keeps its current object.
						feed.CategoryName = Constants.CATEGORY_MY_FEED;
						if (!fRssDataManager.HasFeed(feed.FeedID))
						{
							fRssDataManager.AddFeed(feed);
						}
						spp.IncreCurStep();
					}
					loadFeedMsgBox.Close();
				}
				else
				{
					// An empty reply to a visible request shows NO_FEED_FOUND instead of a
					// progress box.
					SmartMsgBox.Info(StringResources.INST.Get("NO_FEED_FOUND")).Show();
					GetRequestMsgBox(msgID).Close();
				}
			}
			else
			{
				foreach (object o in packet.Content)
				{
					RssFeed feed = (RssFeed)o;
					if (!fRssDataManager.HasFeed(feed.FeedID))
					{
						fRssDataManager.AddFeed(feed);
					}
				}

			}
			
			fMyFeedListView.Update();
			fMyFeedListView.Invalidate();
			if (packet.Content.Count > 0)
				RequestFetchFeedsInfo(packet.Content);
		}

		/// <summary>
		/// Content alternates a long feed ID and an int flag word, and bit 0 sets PreferFullText.
		/// For example, [5L, 1, 9L, 0] sets feed 5 to true and feed 9 to false. Unknown IDs are
		/// skipped; a wrong type or an odd count throws, and the catch logs it, dropping the
		/// remaining pairs.
		/// </summary>
		private void OnFeedsInfoRecved(string msgID, RssPacket packet)
		{
			try
			{
				long feedID = 0;
				int prop = 0;
				for (int i = 0; i < packet.Content.Count; i += 2)
				{
					feedID = (long)packet.Content[i];
					prop = (int)packet.Content[i + 1];
					if(fRssDataManager.HasFeed(feedID))
						fRssDataManager.GetFeed(feedID).PreferFullText = ((prop & 1) != 0);
				}
			}
			catch(System.Exception e) 
			{
				if (Logger.IsErrorEnabled)
					Logger.Error("OnFeedsInfoRecved", e);
			}
		}

		/// <summary>
		/// Only feeds not yet in the category store are tagged with the open category's name and
		/// added; duplicates are skipped but still move the progress on.
		/// </summary>
		private void OnCategoryFeedRecved(string msgID, RssPacket packet)
		{
			if (HasRequestMsgBox(msgID))
			{
				SimpleProgressProvider spp = new SimpleProgressProvider(packet.Content.Count);
				SmartProgressMsgBox loadFeedMsgBox = SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING_RSS_CHANNELS"), spp);
				loadFeedMsgBox.Show();

				GetRequestMsgBox(msgID).Close();
		
				foreach (RssFeed feed in packet.Content)
				{
					if (loadFeedMsgBox.Result == SmartMsgBoxStyle.CANCEL)
					{
						break;
					}
					if (!fCategoryDataManager.HasFeed(feed.FeedID))
					{
						feed.CategoryName = fCategoryFeedListView.Category.Name;
						fCategoryDataManager.AddFeed(feed);
					}
					spp.IncreCurStep();
				}
				loadFeedMsgBox.Close();
				fCategoryFeedListView.Refresh();
			}
		}

		/// <summary>
		/// One step of "update all". The feed is found from the first item's ParentFeedID, its
		/// stored items missing from the reply are removed, and new items are added up to the
		/// limit. Unless the user cancelled, the next queued feed is then requested.
		/// </summary>
		private void OnUpdateAllItemsRecved(string msgID, RssPacket packet)
		{
			if (HasRequestMsgBox(msgID))
			{
				SmartProgressMsgBox updateFeedMsg = (SmartProgressMsgBox)GetRequestMsgBox(msgID);
				SimpleProgressProvider spp = new SimpleProgressProvider(packet.Content.Count);
				updateFeedMsg.ProgressProvider = spp;

				// an empty reply, or one for a feed deleted meanwhile, syncs nothing: go on with the next feed
				RssFeed nFeed = packet.Content.Count == 0 ? null : fRssDataManager.GetFeed(((RssItem)packet.Content[0]).ParentFeedID);
				IList newMItems = packet.Content;

				ArrayList oldItems = nFeed == null ? new ArrayList() : fRssDataManager.GetFeedItems(nFeed);

				for (int i=0; i<oldItems.Count; ++i)
				{
					if (!newMItems.Contains(oldItems[i]))
						fRssDataManager.RemoveItemWithContent((RssItem)oldItems[i]);					
				}


				for (int i = 0; nFeed != null && i < packet.Content.Count; i++)
				{
					if (updateFeedMsg.Result == SmartMsgBoxStyle.CANCEL)
					{
						break;
					}
					// Items are added while the feed stays under the limit. With a limit of 10 and
					// 8 stored, 2 more are added and the rest are dropped; with 0, all are added.
					if (MaxNumOfItemPerFeed == 0 || nFeed.NumOfItems < MaxNumOfItemPerFeed)
						fRssDataManager.AddItem((RssItem)packet.Content[i]);
					spp.IncreCurStep();
				}

				// then update next feed
				if (updateFeedMsg.Result != SmartMsgBoxStyle.CANCEL)
        {
          // The provider is cleared so the next step's box shows the feed title text rather than
          // stale progress.
          updateFeedMsg.ProgressProvider = null;
          UpdateNextFeed((Queue)GetReplyParam(msgID), updateFeedMsg);
        }
			    
				fMyFeedListView.Invalidate();
				OnPreviewChanged();
			}
		}

		/// <summary>
		/// With a box pending, it counts replied items whose keys are not stored yet. If there are
		/// none, it reports NO_NEW_ITEMS and returns without refreshing. Otherwise it prunes stored
		/// items missing from the reply and adds unseen ones up to the limit. Without a box, every
		/// item is added as is.
		/// </summary>
		private void OnMyFeedItemsRecved(string msgID, RssPacket packet)
		{
			if (HasRequestMsgBox(msgID))
			{
				// get new items
				IList newMItems = packet.Content;
				int nNumOfNewMItems = newMItems.Count;
				for (int i = 0; i < newMItems.Count; i++)
				{
					RssItem item = (RssItem)newMItems[i];
					if(fRssDataManager.HasItem(item.Key))
						nNumOfNewMItems--;
				}

				// An empty reply also lands here, so Content[0] below always exists.
				if (nNumOfNewMItems == 0)
				{
					SmartMsgBox.Info(StringResources.INST.Get("NO_NEW_ITEMS")).Show();
					GetRequestMsgBox(msgID).Close();
					return;
				}

				RssFeed nFeed = fRssDataManager.GetFeed(((RssItem)packet.Content[0]).ParentFeedID);
				// A reply for a feed that is no longer subscribed just closes the box.
				if (nFeed == null)
				{
					GetRequestMsgBox(msgID).Close();
					return;
				}
				ArrayList oldItems = fRssDataManager.GetFeedItems(nFeed);

				for (int i=0; i<oldItems.Count; ++i)
				{
					if (!newMItems.Contains(oldItems[i]))
						fRssDataManager.RemoveItemWithContent((RssItem)oldItems[i]);					
				}
				SimpleProgressProvider spp = new SimpleProgressProvider(packet.Content.Count);
				SmartProgressMsgBox loadItemMsgBox = SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING_RSS_ITEMS"), spp);
				loadItemMsgBox.Show();

				GetRequestMsgBox(msgID).Close();
				foreach (object o in newMItems)
				{
					RssItem item = (RssItem)o;
					if (loadItemMsgBox.Result == SmartMsgBoxStyle.CANCEL)
					{
						break;
					}
					if ((MaxNumOfItemPerFeed == 0 || nFeed.NumOfItems < MaxNumOfItemPerFeed) && 
						!fRssDataManager.HasItem(item.Key))
						fRssDataManager.AddItem(item);
					spp.IncreCurStep();
				}

				loadItemMsgBox.Close();
			}
			else
			{
				for (int i = 0; i < packet.Content.Count; i++)
				{
					fRssDataManager.AddItem((RssItem)packet.Content[i]);
				}
			}

			fItemListView.Update();
			fItemListView.Invalidate();
			// Flags the component as needing attention when another component is active.
			OnNewItemPushed();
		}

		/// <summary>
		/// Browsed items go into the category store with no per-feed limit; an empty reply reports
		/// NO_NEW_ITEMS.
		/// </summary>
		private void OnCategoryFeedItemsRecved(string msgID, RssPacket packet)
		{
			if (HasRequestMsgBox(msgID))
			{
				if (packet.Content.Count == 0)
				{
					SmartMsgBox.Info(StringResources.INST.Get("NO_NEW_ITEMS")).Show();
					GetRequestMsgBox(msgID).Close();
				}
				else
				{
					RssFeed nFeed = fCategoryDataManager.GetFeed(((RssItem)packet.Content[0]).ParentFeedID);
					if (nFeed == null)
					{
						GetRequestMsgBox(msgID).Close();
					}
					else
					{
						SimpleProgressProvider spp = new SimpleProgressProvider(packet.Content.Count);
						SmartProgressMsgBox loadItemMsgBox = SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING_RSS_ITEMS"), spp);
						loadItemMsgBox.Show();

						GetRequestMsgBox(msgID).Close();
						foreach (RssItem item in packet.Content)
						{
							if (loadItemMsgBox.Result == SmartMsgBoxStyle.CANCEL)
							{
								break;
							}
							fCategoryDataManager.AddItem(item);
							spp.IncreCurStep();
						}
						loadItemMsgBox.Close();
						fCategoryFeedItemListView.Update();
						fCategoryFeedItemListView.Invalidate();
					}
				}
			}
		}

		private void OnAddFeedRecved(string msgID, RssPacket packet)
		{
			if (HasRequestMsgBox(msgID))
			{
				SmartMsgBox.Info(StringResources.INST.Get("SUBSCRIPTION_SUCCEEDED")).Show();
				GetRequestMsgBox(msgID).Close();
				// The reply parameter is dropped once the subscription is confirmed; AddFeed is
				// skipped for IDs already held.
				RemoveReqParamIfExist(msgID);

				foreach (RssFeed feed in packet.Content)
				{
					if (!fRssDataManager.HasFeed(feed.FeedID))
					{
						fRssDataManager.AddFeed(feed);
					}
				}

				fMyFeedListView.Update();
				fMyFeedListView.Invalidate();
				// Refreshes the "(n)" count on the main view's my-channels entry.
				OnNumberOfMyChannelChanged();
			}
		}

		/// <summary>
		/// Content[0] is the item body. It is stored only if the viewer still shows the item it
		/// belongs to, in whichever store holds that item, and the item is then marked read. The
		/// viewer is refreshed either way.
		/// </summary>
		private void OnBodyRecved(string msgID, RssPacket packet)
		{
			if (HasRequestMsgBox(msgID))
			{
				RssItemContent content = (RssItemContent)packet.Content[0];
				GetRequestMsgBox(msgID).Close();

				// The reply parameter is read before RemoveReqParamIfExist deletes it.
				content.IsFullText = ((Action)GetReplyParam(msgID)) == Action.FETCH_BODY;               
				RemoveReqParamIfExist(msgID);

				RssItem curItem = fItemContentView.Item;
				if (curItem != null && curItem.IsMyContent(content))
				{
          if (IsMyFeedItem(curItem))
          {
             fRssDataManager.AddContent(content);
          }
          else
          {
             fCategoryDataManager.AddContent(content);
          }
          
				  if (!curItem.Viewed) SetViewed(curItem);
				}

				fItemContentView.Update();
				fItemContentView.UpdateMenu();
				fItemContentView.Invalidate();
				OnPreviewChanged();
			}
		}

		private void OnErrorRecved(string msgID, RssPacket packet)
		{
			if (HasRequestMsgBox(msgID))
			{
				string errInfo;
				// Content[0] holds the error code. Codes not listed produce the UNKNOWN and ERROR
				// strings joined with no separator.
				switch ((ErrorCode)packet.Content[0])
				{
					case ErrorCode.FEED_NOT_FOUND:
						errInfo = string.Format(StringResources.INST.Get("NOT_FOUND"), StringResources.INST.Get("FEED"));
						break;

					case ErrorCode.HTTP_ERR:
						errInfo = StringResources.INST.Get("HTTP_ERR");
						break;

					case ErrorCode.INVALID_RSS:
						errInfo = string.Format(StringResources.INST.Get("INVALID"), StringResources.INST.Get("RSS"));
						break;

					case ErrorCode.INVALID_URL:
						errInfo = string.Format(StringResources.INST.Get("INVALID"), StringResources.INST.Get("URL"));
						break;

					case ErrorCode.ITEM_NOT_FOUND:
						errInfo = string.Format(StringResources.INST.Get("NOT_FOUND"), StringResources.INST.Get("ITEM"));
						break;

					case ErrorCode.RSC_NOT_AVAILABLE:
						errInfo = string.Format(StringResources.INST.Get("NOT_FOUND"), StringResources.INST.Get("RESOURCE"));
						break;

					default:
						errInfo = new StringBuilder(StringResources.INST.Get("UNKNOWN")).Append(StringResources.INST.Get("ERROR")).ToString();
						break;
				}
				SmartMsgBox.Error(errInfo).Show();
				GetRequestMsgBox(msgID).Close();
			}
		}

		/// <summary>
		/// A feed already subscribed has its new items fetched only when Pushable is set; this goes
		/// through RequestListNewItems, so a progress box appears. Unknown feeds are added without
		/// items.
		/// </summary>
		private void OnUpdateFeedRecved(string msgID, RssPacket packet)
		{
			foreach (RssFeed feed in packet.Content)
			{
				if (fRssDataManager.HasFeed(feed.FeedID))
				{
					if (fSetting.Pushable)
					{
						RequestListNewItems(fRssDataManager.GetFeed(feed.FeedID));
					}
				}
				else
				{
					fRssDataManager.AddFeed(feed);
				}
			}
		}

		private void OnDeleteRecved(string msgID, RssPacket packet)
		{
			// Content holds boxed long feed IDs.
			foreach (long id in packet.Content)
			{
				fRssDataManager.RemoveFeedWithItems(id);
			}
			fMyFeedListView.Update();
			fMyFeedListView.Invalidate();
		}

		private void OnResourcesRecved(string msgID, RssPacket packet)
		{
			foreach (RssResource res in packet.Content)
			{
				fRssDataManager.AddResource(res);
			}
			fItemContentView.UpdateMenu();
		}


		/// <summary>
		/// Requests only the first resource of the item that has no content yet. Each reply in
		/// OnResourceContentRecved calls this again, so resources load one by one until all have
		/// content. Images go through RequestGetPicture, and everything else through
		/// RequestGetResource.
		/// </summary>
		internal void GetPictureInResources(RssItem item)
		{
			ArrayList resources = fRssDataManager.GetResourcesOfItem(item);
			foreach (RssResource res in resources)
			{
				if (res.Content == null)
				{
					SmartMsgBox loadRscMsgBox = SmartProgressMsgBox.Progress(StringResources.INST.Get("LOADING_RESOURCE") + " " + res.ResourceIndex.ToString());
					if(res.IsImage())
						RequestGetPicture(res, loadRscMsgBox);
					else
						RequestGetResource(res, loadRscMsgBox);
					break;	// get one at a time
				}
			}
		}

		private void OnResourceContentRecved(string msgID, RssPacket packet)
		{
			if (HasRequestMsgBox(msgID))
			{
				RssResourceContent resc = (RssResourceContent)packet.Content[0];
				// Content is stored only when both ItemID and ParentFeedID match the item shown,
				// so a late reply for another item is not attached.
				if (fItemContentView.Item != null && resc.ItemID.Equals(fItemContentView.Item.ItemID) && resc.ParentFeedID == fItemContentView.Item.ParentFeedID)
					fRssDataManager.AddResourceContent(resc);
				GetRequestMsgBox(msgID).Close();
				fItemContentView.Update();
				fItemContentView.UpdateMenu();
				fItemContentView.Invalidate();
				GetPictureInResources(fItemContentView.Item);
			}
		}


		/// <summary>
		/// Both overloads remove items with their content from the subscribed store only, then
		/// refresh the item list and the preview.
		/// </summary>
		public void RemoveItemFromDB(RssItem[] items)
		{
			foreach(RssItem item in items)
			{
				fRssDataManager.RemoveItemWithContent(item);
			}
			fItemListView.Update();
			fItemListView.Invalidate();
			OnPreviewChanged();
		}

		public void RemoveItemFromDB(RssItem item)
		{
			fRssDataManager.RemoveItemWithContent(item);
			
			fItemListView.Update();
			fItemListView.Invalidate();
			OnPreviewChanged();
		}


		#endregion

		#region IComponent Members

		public event ComponentChangedHandler PreviewChanged
		{
			// Synchronized accessors lock on the instance while changing the delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _previewChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _previewChanged -= value; }
		}

		public string Identifier
		{
			get
			{
				return "RSS";
			}
		}

		public string DisplayName
		{
			get
			{
				return StringResources.INST.Get("RSS");
			}
		}


		public System.Drawing.Image Icon
		{
			get
			{
				return ImageResources.INSTANCE.Get("_ICON");
			}
		}

		public ComponentStatus Status
		{
			get
			{
				return fStatus;
			}
		}

		public bool CanOpen
		{
			get
			{
				// The component can be opened only in NORMAL or ATTENTION, or any state other than
				// INACCESSIBLE and LOADING.
				return fStatus != ComponentStatus.INACCESSIBLE && fStatus != ComponentStatus.LOADING;
			}
		}

		/// <summary>
		/// Lists unread subscribed items and keeps the last slot for MORE_ENTRY, or NO_MORE_ENTRY
		/// when none are unread. The size check runs after every item, read or not, so with MaxSize
		/// 5 at most 4 items come before the marker.
		/// </summary>
		public void PopulatePreview(ComponentPreviewEntryList entries)
		{
			if (fStatus == ComponentStatus.INACCESSIBLE)
			{
				// do nothing, can't open component
			}
			else if (fStatus == ComponentStatus.LOADING)
			{
				entries.Add(SimpleInfoPreviewEntry.LOADING_ENTRY);
			}
			else
			{
				int n = 0;
				foreach (RssItem item in fRssDataManager.Items)
				{
					if (!item.Viewed)
					{
						entries.Add(item);
						n++;
					}
					if (n >= entries.MaxSize - 1)
					{
						break;
					}
				}
				if (n > 0)
					entries.Add(SimpleInfoPreviewEntry.MORE_ENTRY);
				else
					entries.Add(SimpleInfoPreviewEntry.NO_MORE_ENTRY);

			}
		}

		/// <summary>
		/// 初始化，每次被激活都会调用一次
		/// 注册 communicator processor
		/// </summary>
		public void Load()
		{
			// LOADING is set first so the preview shows the loading entry. fCategories must exist
			// before OnNumberOfMyChannelChanged indexes it. The silent feed list is requested only
			// when online, and NORMAL is set last, after registration.
			ChangeStatus(ComponentStatus.LOADING);

			fRssDataManager.Load();

			fCategories = new RssMainViewCategory[2];
			fCategories[0] = new RssMainViewCategory(RssMainViewCategoryType.MY_CHANNEL, ImageResources.INSTANCE.Get("FEED"),
				StringResources.INST.Get("MY_CHANNELS"), StringResources.INST.Get("YOUR_RSS_SUBSCRIPTIONS"));
			fCategories[1] = new RssMainViewCategory(RssMainViewCategoryType.BROWSE_CHANNEL, ImageResources.INSTANCE.Get("GLOBE"),
				StringResources.INST.Get("CATEGORIES"), StringResources.INST.Get("BROWSE_RSS_CATEGORIES"));

			fRssMainView.Input = fCategories;

			OnNumberOfMyChannelChanged();

			fItemContentView.Update();
			fMyFeedListView.Update();
			fItemListView.Update();

			if (Brinora.Telvonex.Core.MoApp.INST.Communicator.IsOnline)
			{
				RequestListFeedSilent();
			}


			Brinora.Telvonex.Core.MoApp.INST.Communicator.RegisterProcessor(this);
			Brinora.Telvonex.Core.MoApp.INST.Communicator.RegisterStatusListener(this);
			Brinora.Telvonex.Core.MoApp.INST.ComponentManager.ActiveComponentChanged += OnCurComponentChanged;
			ChangeStatus(ComponentStatus.NORMAL);
		}

		public void OnNumberOfMyChannelChanged()
		{
			// With 3 subscribed feeds, the entry reads "(3)". This throws if Load has not created
			// fCategories.
			fCategories[0].AddInfo = new StringBuilder("(").Append(fRssDataManager.Feeds.Count).Append(")").ToString();
			if (fRssMainView != null)
				fRssMainView.Invalidate();
		}

		/// <summary>
		/// Left empty; nothing is released here.
		/// </summary>
		public void Finalize()
		{
		}

		public void OpenMainView()
		{
			OpenRssMainView();
		}

		public void OpenViewForEntry(IComponentPreviewEntry entry)
		{
			// MORE_ENTRY opens the main view. Other entries open only when they are RssItem
			// objects, and the rest are ignored.
			if (entry == SimpleInfoPreviewEntry.MORE_ENTRY)
				OpenMainView();
			else 
			{
				RssItem item = entry as RssItem;
				if (item != null)
					OpenItemContentView(item);
			}
		}

		private void ChangeStatus(ComponentStatus status)
		{
			if (fStatus != status)
			{
				fStatus = status;
				OnPreviewChanged();
			}
		}

		private void OnPreviewChanged()
		{
			if (_previewChanged != null)
			{
				_previewChanged(this);
			}
		}

		#endregion

    #region CommunicatorStatusChange
    /// <summary>
		/// 实现ICommunicatorStatusListener的方法，让Commnunicator的状态改变通知用户
		/// 在 communicator 中注册状态监听器的时候调用
		/// </summary>
		public void CommunicatorStatusChanged(ICommunicator communicator, CommunicatorStatus status)
		{
		}

		#endregion

		#region Help Methods
		public bool IsMyFeedItem(RssItem item)
		{
			return fRssDataManager.HasItem(item.Key);
		}

		private void OnCurComponentChanged(IComponent cur)
		{
			// Becoming the active component clears ATTENTION back to NORMAL.
			if( cur == this)
				ChangeStatus(ComponentStatus.NORMAL);
		}

		/// <summary>
		/// Callers check Viewed first, so each item lowers the unread count only once. The feed is
		/// looked up in both stores and decremented wherever it is found.
		/// </summary>
		private void SetViewed(RssItem item)
		{
			item.Viewed = true;
			RssFeed feed = fRssDataManager.GetFeed(item.ParentFeedID);
			if (feed != null)
			{
				feed.NumOfUnreadItems -= 1;
			}
			feed = fCategoryDataManager.GetFeed(item.ParentFeedID);
			if (feed != null)
			{
				feed.NumOfUnreadItems -= 1;
			}
		}

		/// <summary>
		/// 好烂的实现
		/// </summary>
		private void OnNewItemPushed()
		{
			// ATTENTION is set only while another component is active; the preview is refreshed in
			// both cases.
			if (Brinora.Telvonex.Core.MoApp.INST.ComponentManager.AcitveComponent != this)
				ChangeStatus(ComponentStatus.ATTENTION);
			OnPreviewChanged();
		}

		#endregion

		#region ISmartIndicatorProvider Members

		public event SmartIndicatorChangedHandler IndicatorChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _indChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _indChanged -= value; }
		}

		public bool ShowIndicator
		{
			get {
				// The indicator is never shown, whatever IndicatorImage returns.
				return false;
			}
		}

		public Image IndicatorImage
		{
			get {
				return ImageResources.INSTANCE.Get("_IND");
			}
		}

		public void OnIndicatorNoticed() {
		}

		/// <summary>
		/// Raises IndicatorChanged for any listeners.
		/// </summary>
		private void OnIndicatorChanged() {
			if (_indChanged != null) _indChanged(this);
		}

		#endregion
	}
}
