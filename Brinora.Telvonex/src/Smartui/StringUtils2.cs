/*
 * Wraps a character array into display lines that fit a pixel width for a given font. Inline tags
 * found by an optional detector count as images of their own width. The result is a flat list of
 * start and length pairs, two entries per line. Lines break at a newline, before a wide Chinese
 * character, at the last space or after the last punctuation mark, or before any character when no
 * break point has been seen. The shorter overload passes -1, so the line count is not limited.
 */
using System.Collections;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Smartui {
	public class StringUtils2 :StringUtils {
		/// <summary>
		/// Spilt the text into lines to fit the specified font and display width,
		/// it returns a list of start index and length of each line.
		/// </summary>
		/// <param name
		/// ="font">
		/// specified font
		/// </param>
		/// <param name
		/// ="tagDetector">
		/// tag detector
		/// </param>
		/// <param name
		/// ="text">
		/// specified text
		/// </param>
		/// <param name
		/// ="width">
		/// specified display width
		/// </param>
		/// <returns> a list of integers,
		/// where a[2*i] is the start index of a line, and a[2*i + 1] is its length.
		/// </returns>
		public static ArrayList SplitTextToLineIdx(System.Drawing.Font font, ISmartDocLineTagDetector tagDetector, char[] text, int width) {
			// -1 turns off the limit, because every limit check requires maxNumOfLines > 0.
			return SplitTextToLineIdx(font, tagDetector, text, width, -1);
		}

		/// <summary>
		/// Spilt the text into lines to fit the specified font and display width,
		/// it returns a list of start index and length of each line.
		/// </summary>
		/// <param name
		/// ="font">
		/// specified font
		/// </param>
		/// <param name
		/// ="tagDetector">
		/// tag detector
		/// </param>
		/// <param name
		/// ="text">
		/// specified text
		/// </param>
		/// <param name
		/// ="width">
		/// specified display width
		/// </param>
		/// <param name
		/// ="maxNumOfLines">
		/// limit the maximum number of lines to be returned
		/// </param>
		/// <returns> a list of integers,
		/// where a[2*i] is the start index of a line, and a[2*i + 1] is its length.
		/// </returns>
		public static ArrayList SplitTextToLineIdx(System.Drawing.Font font, ISmartDocLineTagDetector tagDetector, char[] text, int width, int maxNumOfLines) {
			ArrayList list = new ArrayList();
			// Null or empty text, or a width of zero or less, gives an empty list.
			if (text == null || text.Length == 0 || width <= 0) {
				return list;
			}
			FontSizeCache fontCache = GetSizeCache(font);
			int curLineWidth = 0;
			// Index of the last character where the current line may break, or -1 when the current
			// line has none yet.
			int lastReturnIdx = -1;
			int curLineFirstCharIdx = 0;
			for (int i = 0; i < text.Length; i++) {
				char c = text[i];
				ISmartDocLineTag tag;
				// Tags are tested before the character itself, and the detector gets an inclusive
				// end index.
				if (tagDetector != null && (tag = tagDetector.DetectTag(text, i, text.Length - 1)) != null) {
					// encounter a tag
					curLineWidth += tag.Image.Width;
					// a tag wider than the whole line still starts a line, which it then holds alone
					if (curLineWidth > width && i > curLineFirstCharIdx) {
						// too long
						list.Add(curLineFirstCharIdx);
						list.Add(i - curLineFirstCharIdx);
						// The list holds two entries per line, so a limit of 3 lines stops at 6
						// entries.
						if (maxNumOfLines > 0 && list.Count >= maxNumOfLines << 1) {
							return list;
						}
						// stay 0 width on tag
						i--;
						curLineWidth = 0;
						lastReturnIdx = -1;
						curLineFirstCharIdx = i + 1;
					} else {
						// display on same line
						i = tag.EndIdx;
						lastReturnIdx = i;
					}
					continue;
				}
				switch(c) {
					case '\n':
						// return immediately
						list.Add(curLineFirstCharIdx);
						// The line ends at the newline, which is not counted in the length.
						list.Add(i - curLineFirstCharIdx);
						if (maxNumOfLines > 0 && list.Count >= maxNumOfLines << 1) {
							return list;
						}
						curLineWidth = 0;
						lastReturnIdx = -1;
						curLineFirstCharIdx = i + 1;
						continue;
					case ' ' :
					case ',' :
					case '.' :
					case ':' :
					case ';' :
					case '\t':
					case '\r':
						// These characters mark a break point but are still measured below.
						lastReturnIdx = i;
						break;
				}
				curLineWidth += fontCache.CharWidth(c);
				// a character wider than the whole line stays on it, so every line holds at least one
				if (curLineWidth > width && i > curLineFirstCharIdx) {
					// too long, try to return at last returnable char
					int lastBreakIdx;
					// With 4 px characters and width 10, "abc" overflows at 'c' (12 px). The line
					// is (0,2), and i-- makes 'c' start the next line.
					if (lastReturnIdx < 0) {
						// cannot break, may Chinese
						lastBreakIdx = i;
						i--;
					} else if (FontSizeCache.IsChinese(c)) {
						lastBreakIdx = i;
						i--;
					} else {
						// break at space, or after a mark, which stays on the line
						i = lastReturnIdx;
						lastBreakIdx = char.IsWhiteSpace(text[i]) ? i : i + 1;
					}
					list.Add(curLineFirstCharIdx);
					list.Add(lastBreakIdx - curLineFirstCharIdx);
					if (maxNumOfLines > 0 && list.Count >= maxNumOfLines << 1) {
						return list;
					}
					curLineWidth = 0;
					lastReturnIdx = -1;
					curLineFirstCharIdx = i + 1;
				}
			}
			// curLineFirstCharIdx never exceeds text.Length, so the last line is always added,
			// even past the line limit. It has length 0 after a trailing newline.
			if (curLineFirstCharIdx <= text.Length) {
				list.Add(curLineFirstCharIdx);
				list.Add(text.Length - curLineFirstCharIdx);
			}
			return list;
		}
	}
}
