// The RSS jobs from the start, through the RSS component that Program.Main creates, against the stand-in server
// and feed files served by its HTTP side.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Brinora.Telvonex.Component.Rss2;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Stubs.Server;
using Xunit;
using static Brinora.Telvonex.Tests.AppFixture;
using RssComponent = Brinora.Telvonex.Component.Rss2.Component;

namespace Brinora.Telvonex.Tests
{
	public class RssJobTests
	{
		// The jobs run in AppJobTests' application domain, where the one app of the run lives.
		private static void Job(string name)
		{
			FieldInfo field = typeof(AppJobTests).GetField("gDomain", BindingFlags.NonPublic | BindingFlags.Static);
			AppDomain domain;
			lock (typeof(AppJobTests))
			{
				domain = (AppDomain)field.GetValue(null);
				if (domain == null)
					field.SetValue(null, domain = AppDomain.CreateDomain("AppJobTests", null, AppDomain.CurrentDomain.SetupInformation));
			}
			Runner runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
			string failure = runner.Run(name);
			Assert.True(failure == null, failure);
		}

		public class Runner : MarshalByRefObject
		{
			public string Run(string name)
			{
				try
				{
					typeof(RssJobScenarios).GetMethod(name).Invoke(new RssJobScenarios(AppFixture.Instance), null);
					return null;
				}
				catch (Exception e)
				{
					return (e is TargetInvocationException ? e.InnerException : e).ToString();
				}
			}
		}

		[Fact] public void RssHome() { Job(nameof(RssJobScenarios.RssHome)); }
		[Fact] public void HomeScreenPreview() { Job(nameof(RssJobScenarios.HomeScreenPreview)); }
		[Fact] public void BrowseCategoriesByLanguage() { Job(nameof(RssJobScenarios.BrowseCategoriesByLanguage)); }
		[Fact] public void CategoryFeedsAndAFeedPreview() { Job(nameof(RssJobScenarios.CategoryFeedsAndAFeedPreview)); }
		[Fact] public void SubscribeFromCategory() { Job(nameof(RssJobScenarios.SubscribeFromCategory)); }
		[Fact] public void SubscribeByUrlAndBadUrl() { Job(nameof(RssJobScenarios.SubscribeByUrlAndBadUrl)); }
		[Fact] public void MyChannels() { Job(nameof(RssJobScenarios.MyChannels)); }
		[Fact] public void Unsubscribe() { Job(nameof(RssJobScenarios.Unsubscribe)); }
		[Fact] public void ReadItemsWithPerFeedCap() { Job(nameof(RssJobScenarios.ReadItemsWithPerFeedCap)); }
		[Fact] public void UpdateAllFeeds() { Job(nameof(RssJobScenarios.UpdateAllFeeds)); }
		[Fact] public void ReadItemOriginalAndFullText() { Job(nameof(RssJobScenarios.ReadItemOriginalAndFullText)); }
		[Fact] public void ViewImages() { Job(nameof(RssJobScenarios.ViewImages)); }
		[Fact] public void SettingsReadBack() { Job(nameof(RssJobScenarios.SettingsReadBack)); }
		[Fact] public void PushedUpdate() { Job(nameof(RssJobScenarios.PushedUpdate)); }
	}

	public class RssJobScenarios
	{
		private readonly AppFixture fApp;
		private readonly RssComponent fRss;
		private readonly RssDataManager fData;
		private static bool gCleared;

		public RssJobScenarios(AppFixture app)
		{
			fApp = app;
			CloseOverlays();
			RssRuleTests.WriteFeeds(app.Server);
			typeof(AppJobScenarios).GetMethod("Online", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new AppJobScenarios(app), new object[] { "bob" });
			fRss = (RssComponent)MoApp.INST.ComponentManager.GetComponent("RSS");
			Assert.True(Wait(() => fRss.Status != Component.ComponentStatus.LOADING && fRss.Status != Component.ComponentStatus.INACCESSIBLE), "RSS loaded");
			fData = fRss.DataManager;
			// the store outlives the run's server, whose feed IDs start afresh
			if (!gCleared) Ui(() => fData.ClearFeedsWithItems());
			gCleared = true;
		}

		private static T Top<T>() where T : SmartCanvas
		{
			T c = null;
			Assert.True(Wait(() => (c = Ui(() => Canvas) as T) != null && (bool)Get(c, "fShown")), "shown " + typeof(T).Name);
			return c;
		}

		private static ICollection Input(object list)
		{
			return Ui(() => (ICollection)((SmartListView)list).Input);
		}

		// the entries the list shows, past its filters
		private static ICollection Shown(SmartListView list)
		{
			return Ui(() => ((SmartListControl)Get(list, "fListCtrl")).Entries);
		}

		private static void Sure(Func<bool> cond, string what)
		{
			if (Wait(cond)) return;
			object o = Ui(() => Overlay);
			Assert.True(false, what + ": " + (o is SmartMsgBox ? ((SmartMsgBox)o).Text : "" + o));
		}

		private static void BoxText(string text)
		{
			Sure(() => OverlayText == text, "box " + text);
			CloseOverlays();
		}

		private string Url(string file)
		{
			return RssRuleTests.Url(fApp.Server, file);
		}

		private RssFeed Feeds(string file)
		{
			return ((ICollection)Get(fData, "Feeds")).Cast<RssFeed>().FirstOrDefault(f => f.URL == Url(file));
		}

		// My feed of the file, subscribed now if it is not yet.
		private RssFeed Subscribed(string file)
		{
			if (Feeds(file) == null)
			{
				Ui(() => fRss.RequestAddFeed(Url(file)));
				BoxText(S("SUBSCRIPTION_SUCCEEDED"));
			}
			// the box shows before the feed is stored
			Sure(() => Feeds(file) != null, "subscribed");
			return Feeds(file);
		}

		private RssItem[] ItemsOf(RssFeed feed)
		{
			return fData.GetFeedItems(feed).Cast<RssItem>().OrderBy(i => i.ItemID).ToArray();
		}

		private RssItem[] Read(RssFeed feed)
		{
			Ui(() => fRss.OpenItemListView(feed));
			Assert.Equal("ItemListView", Top<SmartListView>().GetType().Name);
			Sure(() => ItemsOf(feed).Length > 0 && Ui(() => Overlay) == null, "items");
			return ItemsOf(feed);
		}

		public void RssHome()
		{
			Ui(() => fRss.OpenMainView());
			RssMainView view = Top<RssMainView>();
			RssMainViewCategory[] entries = Input(view).Cast<RssMainViewCategory>().ToArray();
			Assert.Equal(new[] { S("MY_CHANNELS"), S("CATEGORIES") }, entries.Select(e => e.LineTextAt(0)));
			Assert.Equal("(" + ((ICollection)Get(fData, "Feeds")).Count + ")", entries[0].AdditionalInfoText);
			Assert.Same(fRss, MoApp.INST.ComponentManager.AcitveComponent);
			// open My channels, as a click on the first entry does
			Ui(() => ((SmartListControl)Get(view, "fListCtrl")).SelectedItemIdx = 0);
			Call(view, "OnOpenFired");
			Top<FeedlListView>();
		}

		public void HomeScreenPreview()
		{
			RssFeed feed = Subscribed("tech.xml");
			RssItem item = Read(feed)[0];
			Component.ComponentPreviewEntryList entries = new Component.ComponentPreviewEntryList(5);
			Ui(() => fRss.PopulatePreview(entries));
			Assert.Contains(item, ((IEnumerable)Get(entries, "fEntries")).Cast<object>());
			Ui(() => fRss.OpenViewForEntry(item));
			Assert.Same(item, Get(Top<ItemContentView>(), "Item"));
			Sure(() => item.Viewed, "viewed");
		}

		public void BrowseCategoriesByLanguage()
		{
			Ui(() => fRss.OpenCategoryLangView());
			Assert.Equal(3, Input(Top<CategoryLangListView>()).Count);
			Ui(() => fRss.OpenCategoryView(Language.CHN));
			CategoryListView list = Top<CategoryListView>();
			Sure(() => Input(list).Cast<RssCategory>().Select(c => c.Name).SequenceEqual(new[] { "科技" }), "CN categories");
			// the directory's second category lists its feeds too
			Ui(() => fRss.OpenCategoryFeedView(Input(list).Cast<RssCategory>().Single()));
			CategoryFeedListView feeds = Top<CategoryFeedListView>();
			Sure(() => Shown(feeds).Cast<RssFeed>().Select(f => f.Title).SequenceEqual(new[] { "Empty" }) && Ui(() => Overlay) == null, "CN category feeds");
			Ui(() => fRss.OpenCategoryLangView());
			Top<CategoryLangListView>();
			Ui(() => fRss.OpenCategoryView(Language.ENG));
			Top<CategoryListView>();
			Sure(() => Input(list).Cast<RssCategory>().Select(c => c.Name).SequenceEqual(new[] { "News" }), "EN categories");
		}

		private RssFeed CategoryFeed(string title)
		{
			Ui(() => fRss.OpenCategoryView(Language.ENG));
			CategoryListView list = Top<CategoryListView>();
			Sure(() => Input(list).Count == 1, "categories");
			Ui(() => fRss.OpenCategoryFeedView(Input(list).Cast<RssCategory>().Single()));
			CategoryFeedListView feeds = Top<CategoryFeedListView>();
			Sure(() => Shown(feeds).Count == 2 && Ui(() => Overlay) == null, "category feeds");
			return Shown(feeds).Cast<RssFeed>().Single(f => f.Title == title);
		}

		public void CategoryFeedsAndAFeedPreview()
		{
			RssFeed feed = CategoryFeed("Harbour News");
			Ui(() => fRss.OpenItemListView(feed));
			SmartListView items = Top<SmartListView>();
			Assert.Equal("ItemListView", items.GetType().Name);
			Sure(() => Input(items).Cast<RssItem>().Count(i => i.ParentFeedID == feed.FeedID) == 2, "preview items");
		}

		public void SubscribeFromCategory()
		{
			RssFeed feed = CategoryFeed("Tech Notes");
			Ui(() => fRss.RequestAddFeed(feed));
			BoxText(S("SUBSCRIPTION_SUCCEEDED"));
			Sure(() => fData.HasFeed(feed.FeedID), "subscribed");
		}

		public void SubscribeByUrlAndBadUrl()
		{
			Ui(() => fRss.OpenMyFeedView());
			Top<FeedlListView>();
			foreach (string url in new[] { Url("page.html"), Url("harbour.xml") })
			{
				Ui(() => fRss.OpenNewFeedEditorView());
				NewFeedEditorView editor = Top<NewFeedEditorView>();
				SetText(editor, "fURLTextBox", url);
				Ui(() => editor.CommandFired((SmartCommand)Get(editor, "fCmdAdd"), new SmartCommandEventArgs()));
				BoxText(url.EndsWith("html") ? string.Format(S("INVALID"), S("RSS")) : S("SUBSCRIPTION_SUCCEEDED"));
			}
			Sure(() => Feeds("harbour.xml") != null, "subscribed");
		}

		public void MyChannels()
		{
			Subscribed("harbour.xml");
			Ui(() => fRss.OpenMyFeedView());
			FeedlListView view = Top<FeedlListView>();
			Ui(() => view.CommandFired((SmartCommand)Get(view, "fCmdRefresh"), new SmartCommandEventArgs()));
			Sure(() => Feeds("harbour.xml").PreferFullText, "full text preferred");
			Assert.Contains(Feeds("harbour.xml"), Input(view).Cast<RssFeed>());
		}

		public void Unsubscribe()
		{
			RssFeed feed = Subscribed("tech.xml");
			Ui(() => fRss.RequestDeleleFeeds(new[] { feed }));
			Assert.Null(Feeds("tech.xml"));
			Ui(() => fRss.RequestListFeeds());
			Sure(() => !(Ui(() => Overlay) is SmartProgressMsgBox), "listed");
			Assert.Null(Feeds("tech.xml"));
		}

		public void ReadItemsWithPerFeedCap()
		{
			RssFeed feed = Subscribed("harbour.xml");
			try
			{
				Ui(() => fRss.RemoveItemFromDB(ItemsOf(feed)));
				fRss.MaxNumOfItemPerFeed = 1;
				Assert.Equal(new[] { "Ships in port" }, Read(feed).Select(i => i.Title));
				fRss.MaxNumOfItemPerFeed = 0;
				Ui(() => fRss.RequestListNewItems(feed));
				Sure(() => ItemsOf(feed).Length == 2, "both items");
			}
			finally
			{
				fRss.MaxNumOfItemPerFeed = 20;
			}
		}

		public void UpdateAllFeeds()
		{
			// a feed with no items does not stop the update of the others
			RssFeed harbour = Subscribed("harbour.xml"), tech = Subscribed("tech.xml"), empty = Subscribed("empty.xml");
			Ui(() => fRss.RemoveItemFromDB(ItemsOf(harbour).Concat(ItemsOf(tech)).ToArray()));
			Ui(() => fRss.OpenMyFeedView());
			FeedlListView list = Top<FeedlListView>();
			Ui(() => list.CommandFired((SmartCommand)Get(list, "fCmdUpdateAll"), new SmartCommandEventArgs()));
			Sure(() => ItemsOf(harbour).Length == 2 && ItemsOf(tech).Length == 1 && Ui(() => Overlay) == null, "all updated");
		}

		public void ReadItemOriginalAndFullText()
		{
			RssFeed feed = Subscribed("harbour.xml");
			RssItem item = Read(feed).Single(i => i.Title == "Ships in port");
			Ui(() => fRss.OpenItemContentView(item));
			ItemContentView view = Top<ItemContentView>();
			Ui(() => view.CommandFired((SmartCommand)Get(view, "fViewOrgBodyCmd"), new SmartCommandEventArgs()));
			Sure(() => item.Content != null && item.Content.Content == "Ships & boats" && !item.Content.IsFullText, "original");
			Ui(() => view.CommandFired((SmartCommand)Get(view, "fViewFullTextBodyCmd"), new SmartCommandEventArgs()));
			Sure(() => item.Content.Content == "The full story." && item.Content.IsFullText, "full text");
			// an item with no content and no link: its summary
			RssItem quiet = ItemsOf(feed).Single(i => i.Title == "Quiet day");
			Ui(() => fRss.OpenItemContentView(quiet));
			Ui(() => view.CommandFired((SmartCommand)Get(view, "fViewFullTextBodyCmd"), new SmartCommandEventArgs()));
			Sure(() => quiet.Content != null && quiet.Content.Content == "Nothing new." && quiet.Content.IsFullText, "summary as full text");
			// the item counts once as read, however often its body comes
			Assert.Equal("(" + ItemsOf(feed).Count(i => !i.Viewed) + ")", feed.AdditionalInfoText);
		}

		public void ViewImages()
		{
			RssFeed feed = Subscribed("harbour.xml");
			RssItem item = Read(feed).Single(i => i.Title == "Ships in port");
			Ui(() => fRss.OpenItemContentView(item));
			ItemContentView view = Top<ItemContentView>();
			Sure(() => item.RssResources.Count == 1 && Ui(() => Overlay) == null, "resources listed");
			Ui(() => view.CommandFired((SmartCommand)Get(view, "fGetAllImages"), new SmartCommandEventArgs()));
			Sure(() => item.RssResources.Cast<RssResource>().Single().Content != null, "picture");
			using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(new MemoryStream(item.RssResources.Cast<RssResource>().Single().Content.Content)))
				Assert.Equal(new System.Drawing.Size(240, 160), b.Size);
		}

		public void SettingsReadBack()
		{
			Ui(() => fRss.OpenMyFeedView());
			FeedlListView list = Top<FeedlListView>();
			Ui(() => list.CommandFired((SmartCommand)Get(list, "fCmdSetting"), new SmartCommandEventArgs()));
			RssSettingEditorView editor = Top<RssSettingEditorView>();
			try
			{
				SetText(editor, "fTxtBoxMaxNumOfItemPerFeed", "7");
				Ui(() => ((SmartCheckBox)Get(editor, "fChkBoxPushable")).Checked = false);
				Call(editor, "OnConfirmed");
				RssSetting read = Ui(() => new RssSetting());
				Assert.Equal(new object[] { 7, false }, new object[] { read.MaxNumOfItemPerFeed, read.Pushable });
			}
			finally
			{
				fRss.MaxNumOfItemPerFeed = 20;
				fRss.Pushable = true;
			}
		}

		public void PushedUpdate()
		{
			RssFeed feed = Subscribed("harbour.xml");
			Read(feed);
			string file = Path.Combine(((RssService)fApp.Server.Services[8]).FeedFolder, "harbour.xml");
			File.WriteAllText(file, string.Format(RssRuleTests.RSS2, "<item><title>Storm</title><guid>n3</guid><description>Wind.</description></item>",
				"http://127.0.0.1:8080/feeds"));
			((RssService)fApp.Server.Services[8]).CheckUpdates();
			Sure(() => ItemsOf(feed).Any(i => i.Title == "Storm"), "pushed item");
		}
	}
}
