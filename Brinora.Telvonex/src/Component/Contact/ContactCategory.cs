/*
 * Represents one contact category as a two-line list entry: title on the first line, description
 * on the second, black text, an empty secondary icon and no check box. Entries sort by title
 * through CompareTo.
 */
using System;
using System.Drawing;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Contact
{
    /// <summary>
    /// The category object in contact category </summary>

    public class ContactCategory : ISmartListEntry, IComparable
    {
        private ContactCategoryType fCategory;
        private Image fIcon;
        private String fTitle;
        private String fDescription;
        private String fAddInfo;

        /// <summary>
        /// The setter stores null as an empty string; the constructor assigns desc directly,
        /// without this mapping.
        /// </summary>
        public String Description
        {
            get { return fDescription; }
            set { fDescription = value == null ? "" : value; }
        }

        public String AddInfo
        {
            get { return fAddInfo; }
            set { fAddInfo = value == null ? "" : value; }
        }

        public ContactCategoryType Category
        {
            get { return fCategory; }
        }

        public ContactCategory(ContactCategoryType category, Image icon, String title, String desc)
        {
            fCategory = category;
            fIcon = icon;
            fTitle = title;
            fDescription = desc;
            fAddInfo = "";
        }
                        
        public Image Icon 
        { 
            get { return fIcon; } 
        }

        public Image SecondaryIcon
        {
            get { return AbstractImageResources.EMPTY_IMAGE; }
        }
        
        public int NumOfTextLines
        { 
            get { return 2;}
        }

        /// <summary>
        /// Index 0 gives the title, 1 the description and any other index an empty string, matching
        /// the two lines reported by NumOfTextLines.
        /// </summary>
        public String LineTextAt(int index)
        { 
            if (index == 0)
            {
                return fTitle;
            }
            else if (index == 1)
            { 
                return fDescription;
            }

            return "";
        }

        public System.Drawing.Color LineForeColorAt(int index)
        { 
            return System.Drawing.Color.Black;
        }

        public String AdditionalInfoText
        { 
            get { return fAddInfo;}
        }

        public System.Drawing.Color AdditionalInfoForeColor
        { 
            get { return System.Drawing.Color.Black;}
        }

        public bool IsCheckable
        { 
            get { return false;}
        }

        /// <summary>
        /// Titles are compared with String.CompareTo, which uses the current culture. Any other
        /// object, including null, returns -1, so this entry sorts before it.
        /// </summary>
        public int CompareTo(Object obj)
        {
            ContactCategory cat = obj as ContactCategory;
            if (cat != null)
            {
                return fTitle.CompareTo(cat.fTitle);
            }

            return -1;
        }
    }
}
