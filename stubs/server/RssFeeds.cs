// Stand-in for the app's server: fetching and parsing news feeds (RSS 2.0 and Atom) for the RSS service, and
// reducing their HTML to plain text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Brinora.Telvonex.Stubs.Server {
	// The error codes the client shows.
	public static class RssError {
		public const byte INVALID_URL = 1, HTTP_ERR = 2, INVALID_RSS = 3, FEED_NOT_FOUND = 4, ITEM_NOT_FOUND = 5, RSC_NOT_AVAILABLE = 6;
	}

	public class FeedException : Exception {
		public readonly byte Code;
		public FeedException(byte code, string msg) : base(msg) { Code = code; }
	}

	public class RssResourceRef {
		public string Url, Mime;
		public int Size;
	}

	public class ParsedItem {
		// The feed's own ID of the item (guid, id, else link, else title): what keeps its item ID stable.
		public string Key, Title = "", Link = "", Author = "", Tags = "", Summary = "", Content;
		public int Date;
		public List<RssResourceRef> Resources = new List<RssResourceRef>();
	}

	public class ParsedFeed {
		public string Title = "";
		// Newest first, as feeds list them.
		public List<ParsedItem> Items = new List<ParsedItem>();
	}

	public static class FeedParser {
		private static readonly XNamespace ATOM = "http://www.w3.org/2005/Atom";
		private static readonly XNamespace CONTENT = "http://purl.org/rss/1.0/modules/content/";
		private static readonly XNamespace DC = "http://purl.org/dc/elements/1.1/";

		public static byte[] Fetch(string url, int maxBytes) {
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
				throw new FeedException(RssError.INVALID_URL, "not an http URL: " + url);
			try {
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
				req.Timeout = 15000;
				using (WebResponse resp = req.GetResponse())
				using (Stream s = resp.GetResponseStream()) {
					MemoryStream m = new MemoryStream();
					byte[] buf = new byte[8192];
					for (int n; (n = s.Read(buf, 0, buf.Length)) > 0; ) {
						m.Write(buf, 0, n);
						if (m.Length > maxBytes) throw new FeedException(RssError.RSC_NOT_AVAILABLE, "too large: " + url);
					}
					return m.ToArray();
				}
			} catch (WebException e) {
				throw new FeedException(RssError.HTTP_ERR, e.Message);
			}
		}

		public static ParsedFeed Parse(byte[] data) {
			XElement root;
			try {
				root = XDocument.Load(new MemoryStream(data)).Root;
			} catch (Exception e) {
				throw new FeedException(RssError.INVALID_RSS, e.Message);
			}
			ParsedFeed feed = new ParsedFeed();
			if (root.Name == "rss" && root.Element("channel") != null) {
				XElement channel = root.Element("channel");
				feed.Title = Text(channel.Element("title"));
				foreach (XElement e in channel.Elements("item")) {
					ParsedItem item = new ParsedItem();
					item.Title = Text(e.Element("title"));
					item.Link = Text(e.Element("link"));
					item.Summary = Text(e.Element("description"));
					item.Content = e.Element(CONTENT + "encoded") == null ? null : Text(e.Element(CONTENT + "encoded"));
					item.Author = Text(e.Element("author") ?? e.Element(DC + "creator"));
					item.Tags = string.Join(",", e.Elements("category").Select(c => c.Value.Trim()));
					item.Date = Date(Text(e.Element("pubDate") ?? e.Element(DC + "date")));
					item.Key = Text(e.Element("guid"));
					foreach (XElement enc in e.Elements("enclosure"))
						item.Resources.Add(Ref((string)enc.Attribute("url"), (string)enc.Attribute("type"), (string)enc.Attribute("length")));
					feed.Items.Add(Finish(item));
				}
			} else if (root.Name == ATOM + "feed") {
				feed.Title = Text(root.Element(ATOM + "title"));
				foreach (XElement e in root.Elements(ATOM + "entry")) {
					ParsedItem item = new ParsedItem();
					item.Title = Text(e.Element(ATOM + "title"));
					foreach (XElement link in e.Elements(ATOM + "link")) {
						string rel = (string)link.Attribute("rel") ?? "alternate";
						if (rel == "alternate" && item.Link == "") item.Link = (string)link.Attribute("href") ?? "";
						if (rel == "enclosure") item.Resources.Add(Ref((string)link.Attribute("href"), (string)link.Attribute("type"), (string)link.Attribute("length")));
					}
					item.Summary = Text(e.Element(ATOM + "summary"));
					item.Content = e.Element(ATOM + "content") == null ? null : Text(e.Element(ATOM + "content"));
					XElement author = e.Element(ATOM + "author");
					item.Author = author == null ? "" : Text(author.Element(ATOM + "name"));
					item.Tags = string.Join(",", e.Elements(ATOM + "category").Select(c => (string)c.Attribute("term")));
					item.Date = Date(Text(e.Element(ATOM + "published") ?? e.Element(ATOM + "updated")));
					item.Key = Text(e.Element(ATOM + "id"));
					if (item.Summary == "" && item.Content != null) item.Summary = item.Content;
					feed.Items.Add(Finish(item));
				}
			} else {
				throw new FeedException(RssError.INVALID_RSS, "neither RSS 2.0 nor Atom: " + root.Name);
			}
			return feed;
		}

		// The key when the feed gives none, and the pictures of the body after the enclosures.
		private static ParsedItem Finish(ParsedItem item) {
			if (item.Key == "") item.Key = item.Link != "" ? item.Link : item.Title;
			foreach (Match m in Regex.Matches(item.Summary + item.Content, "<img[^>]*?src\\s*=\\s*[\"']([^\"']+)[\"']", RegexOptions.IgnoreCase)) {
				string src = WebUtility.HtmlDecode(m.Groups[1].Value);
				if (!item.Resources.Any(r => r.Url == src)) item.Resources.Add(Ref(src, null, null));
			}
			return item;
		}

		private static RssResourceRef Ref(string url, string mime, string length) {
			int size;
			int.TryParse(length, out size);
			if (string.IsNullOrEmpty(mime)) {
				string ext = Path.GetExtension((url ?? "").Split('?', '#')[0]).ToLowerInvariant();
				mime = ext == ".png" ? "image/png" : ext == ".gif" ? "image/gif" : ext == ".jpg" || ext == ".jpeg" ? "image/jpeg" : "application/octet-stream";
			}
			return new RssResourceRef { Url = url ?? "", Mime = mime, Size = size };
		}

		private static string Text(XElement e) {
			return e == null ? "" : e.Value.Trim();
		}

		// RFC 822 (RSS) or ISO 8601 (Atom) as Unix seconds; 0 when unreadable.
		private static int Date(string s) {
			if (s == "") return 0;
			s = Regex.Replace(s, "\\s(GMT|UT|UTC|Z)$", " +0000");
			s = Regex.Replace(s, "\\s([+-]\\d\\d)(\\d\\d)$", " $1:$2");
			DateTimeOffset d;
			if (!DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out d)) {
				int comma = s.IndexOf(',');
				if (comma < 0 || !DateTimeOffset.TryParse(s.Substring(comma + 1), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out d)) return 0;
			}
			return (int)d.ToUnixTimeSeconds();
		}

		// HTML to plain text: scripts and styles dropped, block ends as line breaks, tags removed, entities decoded.
		public static string PlainText(string html) {
			string s = Regex.Replace(html ?? "", "<(script|style)[^>]*>.*?</\\1\\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			s = Regex.Replace(s, "<br\\s*/?>|</(p|div|li|h\\d|tr)\\s*>", "\n", RegexOptions.IgnoreCase);
			s = WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", ""));
			s = Regex.Replace(s, "[ \\t\\r]+", " ");
			return Regex.Replace(s, "\\s*\\n\\s*", "\n").Trim();
		}
	}
}
