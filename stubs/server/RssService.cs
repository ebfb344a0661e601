// Stand-in for the app's server: the RSS service. It fetches the feeds a user names over HTTP, parses them
// (FeedParser), keeps stable feed and item IDs and each user's subscriptions in <data>/rss/, answers the
// categories of <data>/rss/directory.txt, item bodies as plain text, resources and pictures scaled down, and
// pushes a feed to its online subscribers when it gains items. <data>/rss/feeds/ is served at /feeds/ by the
// server's HTTP side, so feeds can be files on this machine.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Brinora.Telvonex.Stubs.Server {
	public partial class TelvonexServer {
		// A file of the RSS feed folder for GET /feeds/<name>, or null.
		private byte[] FeedFile(string path) {
			RssService rss = Services.ContainsKey(MessageType.RSS) ? Services[MessageType.RSS] as RssService : null;
			if (rss == null || !path.StartsWith("/feeds/")) return null;
			string root = Path.GetFullPath(rss.FeedFolder) + Path.DirectorySeparatorChar;
			string file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(path.Substring(7))));
			return file.StartsWith(root) && File.Exists(file) ? File.ReadAllBytes(file) : null;
		}
	}

	public class RssService : IService {
		// Requests, replies and their codes, as the client's Action enum defines them.
		public const byte LIST_FEEDS = 0x01, SUBSCRIBE = 0x03, UNSUBSCRIBE = 0x04, LIST_CATEGORY = 0x05, LIST_CATE_FEED = 0x06,
			FETCH_FEEDS_INFO = 0x0A, FEEDS = 0x11, ERROR = 0x12, DELETED = 0x13, CATEGORIES = 0x14, FEEDS_INFO = 0x16,
			LIST_ITEMS = 0x21, FETCH_BODY = 0x22, LIST_RSC = 0x23, FETCH_RSC = 0x24, FETCH_PICT = 0x25, FETCH_ORG_BODY = 0x26,
			ITEMS = 0x31, BODY = 0x32, RESOURCES = 0x33, RESOURCE = 0x34;
		// Replies stay under the client's 1 MiB packet limit.
		private const int MAX_DATA = 1000000;
		private static readonly string[] LANGS = { null, "EN", "CN" };

		private class Feed {
			public long Id;
			public string Url, Title = "";
			public int LastUpdate, LastItemId;
			public ParsedFeed Parsed;
			public readonly Dictionary<string, int> ItemIds = new Dictionary<string, int>();
		}

		private readonly TelvonexServer fServer;
		private readonly string fDir;
		private readonly object fLock = new object();
		private readonly Dictionary<long, Feed> fFeeds = new Dictionary<long, Feed>();
		private readonly List<KeyValuePair<string, long>> fSubs = new List<KeyValuePair<string, long>>();
		// "user <tab> feed ID" → the last item ID the user has been sent, by a list of items or a push.
		private readonly Dictionary<string, int> fSeen = new Dictionary<string, int>();

		public string FeedFolder { get { return Path.Combine(fDir, "feeds"); } }
		// How often the subscribed feeds are fetched for pushed updates; 0 stops it.
		public int PollSeconds = 60;

		public RssService(TelvonexServer server, string dataDir) {
			fServer = server;
			fDir = Path.Combine(dataDir, "rss");
			Directory.CreateDirectory(FeedFolder);
			foreach (string[] f in Lines("feeds.txt"))
				fFeeds[long.Parse(f[0])] = new Feed { Id = long.Parse(f[0]), Url = f[1], Title = f[2] };
			foreach (string[] i in Lines("items.txt")) {
				Feed f = fFeeds[long.Parse(i[0])];
				f.ItemIds[i[2]] = int.Parse(i[1]);
				f.LastItemId = Math.Max(f.LastItemId, int.Parse(i[1]));
			}
			foreach (string[] s in Lines("subscriptions.txt"))
				fSubs.Add(new KeyValuePair<string, long>(s[0], long.Parse(s[1])));
			new Thread(Poll) { IsBackground = true }.Start();
		}

		public void Handle(Session session, Packet packet) {
			BinaryReader r = new BinaryReader(new MemoryStream(packet.Payload));
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			byte action = r.ReadByte();
			try {
				lock (fLock) Answer(session.User, action, r, w);
			} catch (FeedException e) {
				Console.WriteLine("RSS " + action + ": " + e.Message);
				m.SetLength(0);
				w.Write(ERROR);
				w.Write(action);
				w.Write(e.Code);
			}
			if (m.Length == 0) fServer.DeliveryFailed(session, packet);
			else session.Reply(packet, m.ToArray());
		}

		private void Answer(string user, byte action, BinaryReader r, BinaryWriter w) {
			switch (action) {
				case LIST_FEEDS:
					WriteFeeds(w, LIST_FEEDS, fSubs.Where(s => s.Key == user).Select(s => fFeeds[s.Value]).ToList());
					break;
				case SUBSCRIBE:
					Feed feed = FeedOf(Encoding.UTF8.GetString(r.ReadBytes(ReadShort(r))));
					if (!fSubs.Contains(new KeyValuePair<string, long>(user, feed.Id))) {
						fSubs.Add(new KeyValuePair<string, long>(user, feed.Id));
						Append("subscriptions.txt", user, feed.Id);
					}
					fSeen[user + "\t" + feed.Id] = feed.LastItemId;
					WriteFeeds(w, SUBSCRIBE, new List<Feed> { feed });
					break;
				case UNSUBSCRIBE:
					long[] ids = ReadIds(r);
					fSubs.RemoveAll(s => s.Key == user && ids.Contains(s.Value));
					Save("subscriptions.txt", fSubs.Select(s => s.Key + "\t" + s.Value));
					w.Write(DELETED);
					Wire.WriteInt(w, ids.Length);
					foreach (long id in ids) WriteLong(w, id);
					break;
				case FETCH_FEEDS_INFO:
					ids = ReadIds(r).Where(fFeeds.ContainsKey).ToArray();
					w.Write(FEEDS_INFO);
					Wire.WriteInt(w, ids.Length);
					foreach (long id in ids) {
						WriteLong(w, id);
						Wire.WriteInt(w, HasFullText(fFeeds[id]) ? 1 : 0);
					}
					break;
				case LIST_CATEGORY:
					byte lang = r.ReadByte();
					List<string[]> cats = Categories().Where(c => lang == 0 || lang < LANGS.Length && c[1] == LANGS[lang]).ToList();
					w.Write(CATEGORIES);
					Wire.WriteInt(w, cats.Count);
					foreach (string[] c in cats) {
						Wire.WriteInt(w, int.Parse(c[0]));
						Wire.WriteStr(w, c[2]);
						Wire.WriteInt(w, int.Parse(c[3]));
					}
					break;
				case LIST_CATE_FEED:
					string catId = Wire.ReadInt(r).ToString();
					string[] cat = Categories().FirstOrDefault(c => c[0] == catId);
					int offset = Wire.ReadInt(r), count = Wire.ReadInt(r);
					List<Feed> feeds = new List<Feed>();
					foreach (string[] entry in cat == null ? new List<string[]>() : Lines("directory.txt").Where(e => e[0] == cat[1] && e[1] == cat[2]))
						try { feeds.Add(FeedOf(entry[2])); } catch (FeedException e) { Console.WriteLine("RSS directory " + entry[2] + ": " + e.Message); }
					WriteFeeds(w, LIST_CATE_FEED, feeds.Skip(offset).Take(count > 0 ? count : int.MaxValue).ToList());
					break;
				case LIST_ITEMS:
					feed = Known(ReadLong(r));
					Refresh(feed);
					fSeen[user + "\t" + feed.Id] = feed.LastItemId;
					offset = Wire.ReadInt(r);
					count = Wire.ReadInt(r);
					List<ParsedItem> items = feed.Parsed.Items.Skip(offset).Take(count > 0 ? count : int.MaxValue).ToList();
					w.Write(ITEMS);
					Wire.WriteInt(w, items.Count);
					foreach (ParsedItem i in items) {
						WriteLong(w, feed.Id);
						Wire.WriteInt(w, feed.ItemIds[i.Key]);
						Wire.WriteStr(w, Line(i.Title));
						Wire.WriteInt(w, i.Date);
						Wire.WriteStr(w, i.Link);
						Wire.WriteStr(w, i.Author);
						Wire.WriteStr(w, i.Tags);
						w.Write((byte)Math.Min(i.Resources.Count, 255));
						Wire.WriteInt(w, 0);
					}
					break;
				case FETCH_BODY:
				case FETCH_ORG_BODY:
					feed = Known(ReadLong(r));
					int itemId = Wire.ReadInt(r);
					ParsedItem item = ItemOf(feed, itemId);
					byte[] text = Encoding.UTF8.GetBytes(FeedParser.PlainText(action == FETCH_BODY ? FullText(feed, item) : item.Summary));
					int length = Math.Min(text.Length, MAX_DATA);
					w.Write(BODY);
					WriteLong(w, feed.Id);
					Wire.WriteInt(w, itemId);
					Wire.WriteInt(w, 0);
					Wire.WriteInt(w, length);
					w.Write((byte)0);
					w.Write(text, 0, length);
					break;
				case LIST_RSC:
					feed = Known(ReadLong(r));
					itemId = Wire.ReadInt(r);
					item = ItemOf(feed, itemId);
					w.Write(RESOURCES);
					WriteLong(w, feed.Id);
					Wire.WriteInt(w, itemId);
					Wire.WriteInt(w, item.Resources.Count);
					foreach (RssResourceRef res in item.Resources) {
						Wire.WriteStr(w, res.Url);
						Wire.WriteInt(w, res.Size);
						Wire.WriteStr(w, res.Mime);
					}
					break;
				case FETCH_PICT:
				case FETCH_RSC:
					feed = Known(ReadLong(r));
					itemId = Wire.ReadInt(r);
					byte index = r.ReadByte();
					item = ItemOf(feed, itemId);
					if (index >= item.Resources.Count) throw new FeedException(RssError.RSC_NOT_AVAILABLE, "no resource " + index);
					byte[] data = FeedParser.Fetch(new Uri(new Uri(feed.Url), item.Resources[index].Url).ToString(), MAX_DATA);
					if (action == FETCH_PICT) data = Scale(data, ReadShort(r), ReadShort(r));
					w.Write(RESOURCE);
					WriteLong(w, feed.Id);
					Wire.WriteInt(w, itemId);
					w.Write(index);
					Wire.WriteInt(w, 0);
					w.Write((byte)0);
					w.Write(data);
					break;
			}
		}

		// The feed of a URL, fetched now; a new URL gets the next feed ID.
		private Feed FeedOf(string url) {
			Feed feed = fFeeds.Values.FirstOrDefault(f => f.Url == url) ?? new Feed { Url = url, Id = fFeeds.Count == 0 ? 1 : fFeeds.Keys.Max() + 1 };
			Refresh(feed);
			return feed;
		}

		// Fetches and parses the feed; its new items get the next item IDs. Only a feed that parses is stored.
		private void Refresh(Feed feed) {
			ParsedFeed parsed = FeedParser.Parse(FeedParser.Fetch(feed.Url, MAX_DATA));
			feed.Parsed = parsed;
			feed.LastUpdate = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			bool isNew = !fFeeds.ContainsKey(feed.Id);
			if (isNew || feed.Title != parsed.Title) {
				feed.Title = parsed.Title;
				fFeeds[feed.Id] = feed;
				Save("feeds.txt", fFeeds.Values.Select(f => f.Id + "\t" + f.Url + "\t" + Line(f.Title)));
			}
			// oldest first, so that newer items get higher IDs
			for (int i = parsed.Items.Count - 1; i >= 0; i--) {
				string key = Line(parsed.Items[i].Key);
				parsed.Items[i].Key = key;
				if (feed.ItemIds.ContainsKey(key)) continue;
				feed.ItemIds[key] = ++feed.LastItemId;
				Append("items.txt", feed.Id, feed.LastItemId, key);
			}
		}

		private Feed Known(long id) {
			Feed feed;
			if (!fFeeds.TryGetValue(id, out feed)) throw new FeedException(RssError.FEED_NOT_FOUND, "no feed " + id);
			return feed;
		}

		private ParsedItem ItemOf(Feed feed, int itemId) {
			if (feed.Parsed == null) Refresh(feed);
			ParsedItem item = feed.Parsed.Items.FirstOrDefault(i => feed.ItemIds[i.Key] == itemId);
			if (item == null) throw new FeedException(RssError.ITEM_NOT_FOUND, "no item " + itemId + " in feed " + feed.Id);
			return item;
		}

		private bool HasFullText(Feed feed) {
			try {
				if (feed.Parsed == null) Refresh(feed);
			} catch (FeedException) {
				return false;
			}
			return feed.Parsed.Items.Any(i => i.Content != null);
		}

		// The item's full content; without one, the text of the page it links to; failing that, its summary.
		private static string FullText(Feed feed, ParsedItem item) {
			if (item.Content != null) return item.Content;
			if (item.Link == "") return item.Summary;
			try {
				return Encoding.UTF8.GetString(FeedParser.Fetch(new Uri(new Uri(feed.Url), item.Link).ToString(), MAX_DATA));
			} catch (Exception) {
				return item.Summary;
			}
		}

		// The picture scaled down to fit maxW x maxH, as PNG.
		private static byte[] Scale(byte[] data, int maxW, int maxH) {
			try {
				using (Bitmap src = new Bitmap(new MemoryStream(data))) {
					double f = Math.Min(1.0, Math.Min((double)maxW / src.Width, (double)maxH / src.Height));
					using (Bitmap dst = new Bitmap(src, Math.Max(1, (int)(src.Width * f)), Math.Max(1, (int)(src.Height * f)))) {
						MemoryStream m = new MemoryStream();
						dst.Save(m, ImageFormat.Png);
						return m.ToArray();
					}
				}
			} catch (ArgumentException e) {
				throw new FeedException(RssError.RSC_NOT_AVAILABLE, "not a picture: " + e.Message);
			}
		}

		// directory.txt: "language <tab> category <tab> feed URL" a line, language EN or CN. A category is one
		// (language, name) pair: [id, language, name, number of feeds], the ID its place in the file.
		private List<string[]> Categories() {
			List<string[]> cats = new List<string[]>();
			foreach (IGrouping<string, string[]> g in Lines("directory.txt").GroupBy(e => e[0] + "\t" + e[1]))
				cats.Add(new string[] { cats.Count.ToString(), g.First()[0], g.First()[1], g.Count().ToString() });
			return cats;
		}

		// Fetches the subscribed feeds; one that gained items since a subscriber last had them goes to that
		// subscriber, when online, as a FEEDS push.
		public void CheckUpdates() {
			lock (fLock) {
				List<Feed> fetched = new List<Feed>();
				foreach (Feed feed in fSubs.Select(s => fFeeds[s.Value]).Distinct().ToList())
					try {
						Refresh(feed);
						fetched.Add(feed);
					} catch (FeedException) {
					}
				foreach (KeyValuePair<string, long> sub in fSubs.Where(s => fetched.Contains(fFeeds[s.Value]))) {
					Feed feed = fFeeds[sub.Value];
					string key = sub.Key + "\t" + feed.Id;
					int seen;
					Session session = fServer.SessionOf(sub.Key);
					// a subscription not yet seen since the start counts from now
					if (!fSeen.TryGetValue(key, out seen)) fSeen[key] = seen = feed.LastItemId;
					if (seen == feed.LastItemId || session == null) continue;
					fSeen[key] = feed.LastItemId;
					MemoryStream m = new MemoryStream();
					WriteFeeds(new BinaryWriter(m), 0, new List<Feed> { feed });
					session.Send(Packet.Build(MessageType.RSS, 0, Guid.NewGuid().ToString("N"), m.ToArray()));
				}
			}
		}

		private void Poll() {
			for (int t = 1; ; t++) {
				Thread.Sleep(1000);
				if (PollSeconds > 0 && t % PollSeconds == 0) CheckUpdates();
			}
		}

		private static void WriteFeeds(BinaryWriter w, byte refAction, List<Feed> feeds) {
			w.Write(FEEDS);
			w.Write(refAction);
			Wire.WriteInt(w, feeds.Count);
			foreach (Feed f in feeds) {
				WriteLong(w, f.Id);
				Wire.WriteStr(w, Line(f.Title));
				Wire.WriteStr(w, f.Url);
				Wire.WriteInt(w, f.LastUpdate);
				Wire.WriteInt(w, f.LastItemId);
				Wire.WriteInt(w, 0);
			}
		}

		private static string Line(string s) {
			return (s ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ').Trim();
		}

		private static long[] ReadIds(BinaryReader r) {
			long[] ids = new long[Wire.ReadInt(r)];
			for (int i = 0; i < ids.Length; i++) ids[i] = ReadLong(r);
			return ids;
		}

		private static long ReadLong(BinaryReader r) {
			return ((long)Wire.ReadInt(r) << 32) | (uint)Wire.ReadInt(r);
		}

		private static short ReadShort(BinaryReader r) {
			byte[] b = r.ReadBytes(2);
			return (short)((b[0] << 8) | b[1]);
		}

		private static void WriteLong(BinaryWriter w, long v) {
			Wire.WriteInt(w, (int)(v >> 32));
			Wire.WriteInt(w, (int)v);
		}

		private IEnumerable<string[]> Lines(string name) {
			string file = Path.Combine(fDir, name);
			if (!File.Exists(file)) return new string[0][];
			return File.ReadAllLines(file).Where(l => l.Trim() != "" && !l.StartsWith("#")).Select(l => l.Split('\t')).ToList();
		}

		private void Save(string name, IEnumerable<string> lines) {
			File.WriteAllLines(Path.Combine(fDir, name), lines);
		}

		private void Append(string name, params object[] fields) {
			File.AppendAllText(Path.Combine(fDir, name), string.Join("\t", fields) + "\n");
		}
	}
}
