/*
 * Describes a one-line preview entry for an item, showing the given title with a shared
 * unread-item icon, an empty secondary icon and no extra text.
 */
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Resources;
using System.Drawing;

namespace Brinora.Telvonex.Component.Rss2
{
    public class ItemPreviewEntry : IComponentPreviewEntry
    {
        public Image Icon
        {
            get { return ICON; }
        }

        public Image SecondaryIcon
        {
            get { return AbstractImageResources.EMPTY_IMAGE; }
        }

        public int NumOfTextLines
        {
            get { return 1; }
        }

        /// <summary>
        /// Index 0 is the only line, and every other index, including a negative one, yields an
        /// empty string.
        /// </summary>
        public string LineTextAt(int index)
        {
            if (index == 0)
                return ArticleTitle;
            return "";
        }

        public string AdditionalInfoText
        {
            get { return ""; }
        }

        private string ArticleTitle
        {
            get { return fTitle; }
        }

        public ItemPreviewEntry(string title)
        {
            fTitle = title;
        }

        private string fTitle;

        /// <summary>
        /// The icon is loaded once for the type and shared by every entry.
        /// </summary>
        private static readonly Image ICON = ImageResources.INSTANCE.Get("ITEM_UNREAD");
    }
}
