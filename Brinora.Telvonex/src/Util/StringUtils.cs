using System.Collections;
using System.Drawing;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Util
{
	/// <summary>
	/// Measures, wraps, trims and draws single-line text. Widths are the sum of per-character
	/// advances cached per font, so measuring, wrapping and drawing agree; heights are the font's
	/// line height. Safe to call from any thread.
	/// </summary>
	public class StringUtils
	{
		private const string ELLIPSIS = "...";

		private static readonly Hashtable gCaches = new Hashtable();

		protected class FontSizeCache
		{
			private readonly Font fFont;
			private readonly int[] fAsciiWidths = new int[128];
			private readonly Hashtable fOtherWidths = new Hashtable();

			internal readonly int Height;

			internal FontSizeCache(Font font)
			{
				fFont = font;
				for (int i = 0; i < fAsciiWidths.Length; i++) fAsciiWidths[i] = -1;
				lock (GraphicsUtils.GRAPHICS)
				{
					// The line as drawn, plus a row for the antialiased edge of the descenders.
					Height = (int)System.Math.Ceiling(GraphicsUtils.GRAPHICS.MeasureString("Ag", font).Height) + 1;
				}
			}

			public int CharWidth(char c)
			{
				if (c < ' ') return 0;
				// The measuring surface is shared by all fonts and threads.
				lock (GraphicsUtils.GRAPHICS)
				{
					if (c < 128)
					{
						if (fAsciiWidths[c] < 0) fAsciiWidths[c] = Measure(c);
						return fAsciiWidths[c];
					}
					object w = fOtherWidths[c];
					if (w == null) fOtherWidths[c] = w = Measure(c);
					return (int)w;
				}
			}

			private int Measure(char c)
			{
				return (int)System.Math.Ceiling(GraphicsUtils.GRAPHICS.MeasureString(c.ToString(), fFont).Width);
			}

			public static bool IsChinese(char c)
			{
				return TextUtils.IsChinese(c);
			}
		}

		protected static FontSizeCache GetSizeCache(Font font)
		{
			lock (gCaches)
			{
				FontSizeCache cache = (FontSizeCache)gCaches[font];
				if (cache == null) gCaches[font] = cache = new FontSizeCache(font);
				return cache;
			}
		}

		public static int MeasureFontHeight(Font font)
		{
			return GetSizeCache(font).Height;
		}

		public static Size MeasureChar(char c, Font font)
		{
			FontSizeCache cache = GetSizeCache(font);
			return new Size(cache.CharWidth(c), cache.Height);
		}

		public static Size MeasureString(string text, Font font)
		{
			if (text == null) text = "";
			return MeasureString(text.ToCharArray(), font, 0, text.Length);
		}

		public static Size MeasureString(char[] text, Font font, int start, int len)
		{
			FontSizeCache cache = GetSizeCache(font);
			int width = 0;
			for (int i = start; i < start + len; i++) width += cache.CharWidth(text[i]);
			return new Size(width, cache.Height);
		}

		public static void DrawString(SmartGraphics g, string text, Font font, Color color, int x, int y)
		{
			if (text != null && text.Length > 0) g.DrawString(text, font, color, x, y);
		}

		public static void DrawString(SmartGraphics g, string text, Font font, Color color,
			int x, int y, int width, int height, HAlign hAlign, VAlign vAlign)
		{
			Size size = MeasureString(text, font);
			if (hAlign == HAlign.CENTER) x += (width - size.Width) >> 1;
			else if (hAlign == HAlign.RIGHT) x += width - size.Width;
			if (vAlign == VAlign.CENTER) y += (height - size.Height) >> 1;
			else if (vAlign == VAlign.BOTTOM) y += height - size.Height;
			DrawString(g, text, font, color, x, y);
		}

		public static void DrawShadowedString(SmartGraphics g, string text, Font font, Color foreColor,
			Color shadowColor, int x, int y)
		{
			DrawString(g, text, font, shadowColor, x + 1, y + 1);
			DrawString(g, text, font, foreColor, x, y);
		}

		public static ArrayList SplitText(Font font, string text, int width)
		{
			return SplitText(font, text, width, -1);
		}

		/// <summary>
		/// Wraps the text into at most maxLines lines (no limit when maxLines is not positive).
		/// </summary>
		public static ArrayList SplitText(Font font, string text, int width, int maxLines)
		{
			if (text == null) text = "";
			ArrayList idx = StringUtils2.SplitTextToLineIdx(font, null, text.ToCharArray(), width, maxLines);
			ArrayList lines = new ArrayList(idx.Count >> 1);
			for (int i = 0; i + 1 < idx.Count; i += 2)
				lines.Add(text.Substring((int)idx[i], (int)idx[i + 1]).TrimEnd('\r'));
			return lines;
		}

		public static ArrayList SplitTextToLineIdx(Font font, char[] text, int width)
		{
			return StringUtils2.SplitTextToLineIdx(font, null, text, width);
		}

		/// <summary>
		/// Returns the text unchanged when it fits the width, else the longest head that fits
		/// followed by "...".
		/// </summary>
		public static string TrimTextToWidth(Font font, string text, int width)
		{
			if (text == null || text.Length == 0) return "";
			if (MeasureString(text, font).Width <= width) return text;
			FontSizeCache cache = GetSizeCache(font);
			int room = width - MeasureString(ELLIPSIS, font).Width;
			int len = 0, w = cache.CharWidth(text[0]);
			while (w <= room)
			{
				w += cache.CharWidth(text[++len]);
			}
			return text.Substring(0, len) + ELLIPSIS;
		}
	}
}
