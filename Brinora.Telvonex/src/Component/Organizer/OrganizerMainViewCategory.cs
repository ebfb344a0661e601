/*
 * Represents one category row in a smart list, with a title and a description as its two text
 * lines, a primary icon and an extra info string. Colours are fixed to black, there is no
 * secondary icon, and the row is not checkable. Rows sort by title through CompareTo.
 */
using System;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.Organizer
{
	public class OrganizerMainViewCategory : ISmartListEntry, IComparable
	{
		FolderIndex fFolderIndex;
		System.Drawing.Image fIcon;
		string fTitle;
		string fDescription;		
		string fAddInfo;

		public string Description
		{
			get{ return fDescription; }
			// A null value is stored as an empty string, but the constructor stores desc exactly
			// as passed.
			set{ fDescription = value == null? "" : value; }
		}

		public string AddInfo
		{
			get{ return fAddInfo; }
			set{ fAddInfo = value == null? "" : value; }
		}

		public FolderIndex FolderIndex
		{
			get{return fFolderIndex; }
		}

		public OrganizerMainViewCategory(FolderIndex folderIndex, System.Drawing.Image icon, string title, string desc)
		{
			fFolderIndex = folderIndex;
			fIcon = icon;
			fTitle = title;
			fDescription = desc;
			fAddInfo = "";
		}

		public System.Drawing.Image Icon
		{
			get
			{
				return fIcon;
			}
		}

		public System.Drawing.Image SecondaryIcon
		{
			get
			{
				return AbstractImageResources.EMPTY_IMAGE;
			}
		}

		public int NumOfTextLines
		{
			get
			{
				return 2;
			}
		}

		/// <summary>
		/// Index 0 gives the title and 1 the description, matching NumOfTextLines of 2. Any other
		/// index, including a negative one, gives an empty string.
		/// </summary>
		public string LineTextAt(int index)
		{
			if (index == 0)
			{
				return fTitle;
			}
			else if (index == 1)
			{
				return fDescription; 
			}
			else
				return "";
		}

		public System.Drawing.Color LineForeColorAt(int index)
		{
			return System.Drawing.Color.Black;
		}

		public string AdditionalInfoText
		{
			get
			{
				return fAddInfo;
			}
		}

		public System.Drawing.Color AdditionalInfoForeColor
		{
			get
			{
				return System.Drawing.Color.Black;
			}
		}

		public bool IsCheckable
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Titles are compared with string.CompareTo, which is culture-sensitive. For null or a
		/// non-category object, this entry is reported as ordering first.
		/// </summary>
		public int CompareTo(object obj)
		{
			OrganizerMainViewCategory cat = obj as OrganizerMainViewCategory;
			if (cat != null)
			{
				return fTitle.CompareTo(cat.fTitle);
			}
			else
				return -1;
		}
	}	
}
