// The rules the RSS jobs rest on: feed parsing (RSS 2.0, Atom), the RSS packets as the client encodes and
// decodes them against the stand-in server's RSS service, its error codes, stable IDs and pushed updates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Brinora.Telvonex.Component.Rss2;
using Brinora.Telvonex.Stubs.Server;
using Xunit;
using RssAction = Brinora.Telvonex.Component.Rss2.Action;

namespace Brinora.Telvonex.Tests
{
	public class RssRuleTests
	{
		public const string RSS2 = "<?xml version=\"1.0\"?><rss version=\"2.0\" xmlns:content=\"http://purl.org/rss/1.0/modules/content/\"><channel><title>Harbour News</title>"
			+ "{0}<item><title>Ships in port</title><link>{1}/story.html</link><guid>n2</guid><pubDate>Tue, 10 Jun 2025 08:00:00 GMT</pubDate>"
			+ "<author>ann@news.example</author><category>port</category><category>ships</category>"
			+ "<description>&lt;p&gt;Ships &amp;amp; boats&lt;/p&gt;&lt;img src=\"pic.png\"/&gt;</description>"
			+ "<content:encoded>&lt;p&gt;The full story.&lt;/p&gt;&lt;script&gt;x()&lt;/script&gt;</content:encoded></item>"
			+ "<item><title>Quiet day</title><guid>n1</guid><description>Nothing new.</description></item></channel></rss>";
		public const string ATOM = "<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>Tech Notes</title><entry><title>Hello</title><id>urn:a1</id>"
			+ "<link href=\"{1}/a1.html\"/><link rel=\"enclosure\" href=\"pic.png\" type=\"image/png\" length=\"99\"/>"
			+ "<updated>2025-06-10T08:00:00Z</updated><author><name>Bo</name></author><category term=\"x\"/><summary>Hi &lt;b&gt;there&lt;/b&gt;</summary></entry></feed>";

		// A server with RSS 2.0, Atom, a page, a picture and not-a-feed files in its feed folder, and a directory.
		public static TelvonexServer Server(string dir, int httpPort)
		{
			TelvonexServer server = new TelvonexServer(0, httpPort, dir);
			server.Start();
			WriteFeeds(server);
			return server;
		}

		public static void WriteFeeds(TelvonexServer server)
		{
			string feeds = ((RssService)server.Services[8]).FeedFolder, root = "http://127.0.0.1:" + server.HttpPort + "/feeds";
			File.WriteAllText(Path.Combine(feeds, "harbour.xml"), string.Format(RSS2, "", root));
			File.WriteAllText(Path.Combine(feeds, "tech.xml"), string.Format(ATOM, "", root));
			File.WriteAllText(Path.Combine(feeds, "empty.xml"), "<rss version=\"2.0\"><channel><title>Empty</title></channel></rss>");
			File.WriteAllText(Path.Combine(feeds, "page.html"), "<html><body><p>Not a feed</p></body></html>");
			using (Bitmap b = new Bitmap(480, 320)) b.Save(Path.Combine(feeds, "pic.png"), ImageFormat.Png);
			File.WriteAllText(Path.Combine(feeds, "..", "directory.txt"), "# language, category, feed URL\nEN\tNews\t" + root + "/harbour.xml\nEN\tNews\t"
				+ root + "/tech.xml\nCN\t科技\t" + root + "/empty.xml\n");
		}

		public static string Url(TelvonexServer server, string file)
		{
			return "http://127.0.0.1:" + server.HttpPort + "/feeds/" + file;
		}

		private class Recorder : Session
		{
			public readonly List<Packet> Sent = new List<Packet>();
			public Recorder() { typeof(Session).GetProperty("User").SetValue(this, "bob@users.example"); }
			public override void Send(byte[] packet) { lock (Sent) Sent.Add(Packet.Parse(packet)); }
			public override void Close() { }
		}

		private static RssPacket Ask(TelvonexServer server, RssPacket request, Recorder session = null)
		{
			session = session ?? new Recorder();
			server.Services[8].Handle(session, new Packet { Type = 8, MsgID = "m1", Payload = request.ToByte() });
			Assert.Equal("m1", session.Sent.Last().MsgID);
			return RssPacket.FromByte(session.Sent.Last().Payload);
		}

		private static string Temp()
		{
			return Path.Combine(Path.GetTempPath(), "telvonex-rss-" + Guid.NewGuid().ToString("N"));
		}

		[Fact]
		public void ParsesRss2AndAtomAndRejectsWhatIsNoFeed()
		{
			ParsedFeed rss = FeedParser.Parse(Encoding.UTF8.GetBytes(string.Format(RSS2, "", "http://h")));
			Assert.Equal("Harbour News", rss.Title);
			Assert.Equal(new[] { "n2", "n1" }, rss.Items.Select(i => i.Key));
			ParsedItem ship = rss.Items[0];
			Assert.Equal(new object[] { "Ships in port", "http://h/story.html", "ann@news.example", "port,ships", 1749542400 },
				new object[] { ship.Title, ship.Link, ship.Author, ship.Tags, ship.Date });
			Assert.Equal("Ships & boats", FeedParser.PlainText(ship.Summary));
			Assert.Equal("The full story.", FeedParser.PlainText(ship.Content));
			Assert.Equal("pic.png image/png", ship.Resources.Single().Url + " " + ship.Resources.Single().Mime);
			Assert.Null(rss.Items[1].Content);

			ParsedFeed atom = FeedParser.Parse(Encoding.UTF8.GetBytes(string.Format(ATOM, "", "http://h")));
			ParsedItem hello = atom.Items.Single();
			Assert.Equal(new object[] { "Tech Notes", "urn:a1", "http://h/a1.html", "Bo", "x", 1749542400, "Hi there", 99 },
				new object[] { atom.Title, hello.Key, hello.Link, hello.Author, hello.Tags, hello.Date, FeedParser.PlainText(hello.Summary), hello.Resources.Single().Size });

			foreach (string bad in new[] { "<html><body>page</body></html>", "<rss><channel>" })
				Assert.Equal(RssError.INVALID_RSS, Assert.Throws<FeedException>(() => FeedParser.Parse(Encoding.UTF8.GetBytes(bad))).Code);
		}

		[Fact]
		public void EachRssRecordEncodesAndDecodesAgainstTheService()
		{
			TelvonexServer server = Server(Temp(), 0);
			try
			{
				RssPacket reply = Ask(server, new RssPacket(RssAction.SUBSCRIBE, Url(server, "harbour.xml")));
				Assert.Equal(new object[] { RssAction.FEEDS, RssAction.SUBSCRIBE }, new object[] { reply.Action, reply.RefAction });
				RssFeed feed = (RssFeed)reply.Content.Cast<object>().Single();
				Assert.Equal(new object[] { 1L, "Harbour News", Url(server, "harbour.xml") }, new object[] { feed.FeedID, feed.Title, feed.URL });

				reply = Ask(server, new RssPacket(RssAction.LIST_FEEDS));
				Assert.Equal(RssAction.LIST_FEEDS, reply.RefAction);
				Assert.Equal(1L, ((RssFeed)reply.Content[0]).FeedID);

				reply = Ask(server, new RssPacket(RssAction.FEEDS_INFO, new ArrayList { feed }));
				Assert.Equal(new object[] { 1L, 1 }, reply.Content.Cast<object>());

				reply = Ask(server, new RssPacket(RssAction.CATEGORIES, Language.CHN));
				RssCategory category = (RssCategory)reply.Content.Cast<object>().Single();
				Assert.Equal(new object[] { 1, "科技", 1 }, new object[] { category.ID, category.Name, category.NumOfFeeds });
				reply = Ask(server, new RssPacket(RssAction.CATEGORIES, Language.ALL));
				Assert.Equal(new[] { "News", "科技" }, reply.Content.Cast<RssCategory>().Select(c => c.Name));
				reply = Ask(server, new RssPacket(RssAction.LIST_CATE_FEED, reply.Content[0], 1, 0));
				Assert.Equal(new object[] { RssAction.LIST_CATE_FEED, "Tech Notes" }, new object[] { reply.RefAction, ((RssFeed)reply.Content.Cast<object>().Single()).Title });

				reply = Ask(server, new RssPacket(RssAction.ITEMS, feed, 0, 1, 0));
				RssItem item = (RssItem)reply.Content.Cast<object>().Single();
				Assert.Equal(new object[] { 1L, 2, "Ships in port", 1749542400, "ann@news.example", "port,ships", (byte)1 },
					new object[] { item.ParentFeedID, item.ItemID, item.Title, item.DataAt(3), item.Author, item.Tags, item.RscCnt });

				reply = Ask(server, new RssPacket(RssAction.SEARCH_BODY, item, 0, 0));
				RssItemContent body = (RssItemContent)reply.Content[0];
				Assert.Equal(new object[] { RssAction.BODY, 1L, 2, "Ships & boats" }, new object[] { reply.Action, body.ParentFeedID, body.ItemID, body.Content });
				reply = Ask(server, new RssPacket(RssAction.BODY, item, 0, 0));
				Assert.Equal("The full story.", ((RssItemContent)reply.Content[0]).Content);

				reply = Ask(server, new RssPacket(RssAction.RESOURCES, item));
				RssResource res = (RssResource)reply.Content.Cast<object>().Single();
				Assert.Equal(new object[] { 1L, 2, (byte)0, "pic.png", true }, new object[] { res.ParentFeedID, res.ItemID, res.ResourceIndex, res.URL, res.IsImage() });
				reply = Ask(server, new RssPacket(RssAction.RESOURCE2, res, (short)240, (short)240));
				RssResourceContent pict = (RssResourceContent)reply.Content[0];
				using (Bitmap b = new Bitmap(new MemoryStream(pict.Content)))
					Assert.Equal(new Size(240, 160), b.Size);
				reply = Ask(server, new RssPacket(RssAction.RESOURCE, res, 0, 0));
				Assert.Equal(File.ReadAllBytes(Path.Combine(((RssService)server.Services[8]).FeedFolder, "pic.png")), ((RssResourceContent)reply.Content[0]).Content);

				RssPacket delete = new RssPacket(RssAction.DELETE);
				delete.Content.Add(1L);
				reply = Ask(server, delete);
				Assert.Equal(new object[] { RssAction.DELETED, 1L }, new object[] { reply.Action, reply.Content.Cast<object>().Single() });
				Assert.Empty(Ask(server, new RssPacket(RssAction.LIST_FEEDS)).Content);

				foreach (KeyValuePair<string, ErrorCode> bad in new Dictionary<string, ErrorCode> { { "ftp://x/feed", ErrorCode.INVALID_URL },
					{ Url(server, "missing.xml"), ErrorCode.HTTP_ERR }, { Url(server, "page.html"), ErrorCode.INVALID_RSS } })
				{
					reply = Ask(server, new RssPacket(RssAction.SUBSCRIBE, bad.Key));
					Assert.Equal(new object[] { RssAction.ERROR, RssAction.SUBSCRIBE, bad.Value }, new object[] { reply.Action, reply.RefAction, reply.Content[0] });
				}
				reply = Ask(server, new RssPacket(RssAction.ITEMS, new RssFeed(), 0, 0, 0));
				Assert.Equal(ErrorCode.FEED_NOT_FOUND, reply.Content[0]);
			}
			finally
			{
				server.Stop();
			}
		}

		[Fact]
		public void IdsAndSubscriptionsStayAndAGainedItemIsPushed()
		{
			string dir = Temp();
			TelvonexServer server = Server(dir, 0);
			// the restarted server serves the feeds on the same port, so the stored URLs still work
			int port = server.HttpPort;
			string url = Url(server, "harbour.xml");
			Ask(server, new RssPacket(RssAction.SUBSCRIBE, Url(server, "tech.xml")));
			Ask(server, new RssPacket(RssAction.SUBSCRIBE, url));
			server.Stop();

			server = Server(dir, port);
			try
			{
				((RssService)server.Services[8]).PollSeconds = 0;
				RssPacket reply = Ask(server, new RssPacket(RssAction.LIST_FEEDS));
				RssFeed harbour = reply.Content.Cast<RssFeed>().Single(f => f.FeedID == 2);
				reply = Ask(server, new RssPacket(RssAction.ITEMS, harbour, 0, 0, 0));
				Assert.Equal(new[] { 2, 1 }, reply.Content.Cast<RssItem>().Select(i => i.ItemID));

				Recorder online = new Recorder();
				((IDictionary)AppFixture.Get(server, "fOnline"))["bob@users.example"] = online;
				RssService rss = (RssService)server.Services[8];
				string file = Path.Combine(dir, "rss", "feeds", "harbour.xml");
				rss.CheckUpdates();
				// an item the user has already listed is not pushed; one gained since then is
				File.WriteAllText(file, string.Format(RSS2, "<item><title>Storm</title><guid>n3</guid></item>", "http://h"));
				Assert.Equal(3, Ask(server, new RssPacket(RssAction.ITEMS, harbour, 0, 1, 0)).Content.Cast<RssItem>().Single().ItemID);
				rss.CheckUpdates();
				Assert.Empty(online.Sent);
				File.WriteAllText(file, string.Format(RSS2, "<item><title>Calm</title><guid>n4</guid></item><item><title>Storm</title><guid>n3</guid></item>", "http://h"));
				rss.CheckUpdates();
				RssPacket push = RssPacket.FromByte(online.Sent.Single().Payload);
				Assert.Equal(new object[] { RssAction.FEEDS, RssAction.NO_ACTION, 2L, url }, new object[] { push.Action, push.RefAction, ((RssFeed)push.Content[0]).FeedID, ((RssFeed)push.Content[0]).URL });
			}
			finally
			{
				server.Stop();
			}
		}
	}
}
