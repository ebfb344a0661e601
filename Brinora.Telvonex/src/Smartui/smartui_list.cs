/*
 * Provides list event arguments that carry one entry, and a filter that hides entries whose text
 * lines do not contain a typed string, ignoring case.
 */
using System;

namespace Brinora.Telvonex.Smartui
{
    public class SmartListEventArgs : SmartEventArgs
    {
        public ISmartListEntry Entry
        {
            get { return fEntry; }
        }
        public SmartListEventArgs(ISmartListEntry entry)
        {
            fEntry = entry;
        }
        private ISmartListEntry fEntry;
    }
    public class TextMatchingListContentFilter : ISmartListContentFilter
    {
        public string MatchingText
        {
            get { return fText; }
            // Stored lowercased so IsFiltered can compare it with lowercased lines. Assigning null
            // throws, because ToLower is called on the value.
            set { fText = value.ToLower(); }
        }
        public TextMatchingListContentFilter()
        {
        }

        /// <summary>
        /// Returns true when no non-null line contains the text, and false for an empty or unset
        /// text. For example, the text "Bo" keeps an entry that has a line "Bob Smith".
        /// </summary>
        public bool IsFiltered(ISmartListEntry entry)
        {
            if (fText == null || fText.Length == 0)
            {
                return false;
            }
            else
            {
                bool found = false;
                for (int i = 0; i < entry.NumOfTextLines; i++)
                {
                    if (entry.LineTextAt(i) != null)
                        found |= (entry.LineTextAt(i).ToLower().IndexOf(fText) != -1);
                    if (found)
                    {
                        break;
                    }
                }
                return !found;
            }
        }

        private string fText;
    }

}
