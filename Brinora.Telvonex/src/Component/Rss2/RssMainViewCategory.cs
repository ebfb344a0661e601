/*
 * Turns one RSS category into a two-line row for the smart list. The first line is the title, the
 * second is the description, and the additional-info text sits beside them. Rows sort
 * alphabetically by title.
 */
using System;
using System.Drawing;

using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Rss2
{
public class RssMainViewCategory : ISmartListEntry, IComparable
{
	private RssMainViewCategoryType fCategory;

	private Image fIcon;

	private String fTitle;
	
	private String fDescription;
	
	private String fAddInfo;
	
	public String Description
	{
		get
		{
			return fDescription;
		}
		set
		{
			// A null value is stored as an empty string, so the getter returns "" instead of null
			// after any set.
			fDescription = value == null ? "" : value;
		}
	}
	
	public String AddInfo
	{
		get
		{
			return fAddInfo;
		}
		set
		{
			// Null is stored as "", the same as the value the constructor gives this field.
			fAddInfo = value == null ? "" : value;
		}
	}
	
	public RssMainViewCategoryType Category
	{
		get
		{
			return fCategory;
		}
	}
	
	public RssMainViewCategory(RssMainViewCategoryType category, Image icon, String title, String desc)
	{
		fCategory = category;
		fIcon = icon;
		fTitle = title;
		fDescription = desc;
		fAddInfo = "";
	}

	#region ISmartListEntry Members
	public Image Icon
	{
		get
		{
			return fIcon;
		}
	}

	public Image SecondaryIcon
	{
		get
		{
			return Brinora.Telvonex.Resources.AbstractImageResources.EMPTY_IMAGE;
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
	/// Only indexes 0 (title) and 1 (description) carry text, which matches NumOfTextLines of 2.
	/// Any other index gives "".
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
		return "";
	}

	public Color LineForeColorAt(int index)
	{
		return Color.Black;
	}

	public String AdditionalInfoText
	{
		get
		{
			return fAddInfo;
		}
	}

	public Color AdditionalInfoForeColor
	{
		get
		{
			return Color.Black;
		}
	}

	public bool IsCheckable
	{
		get
		{
			return false;
		}
	}
	#endregion

	/// <summary>
	/// Orders by title with string.CompareTo, which is culture-sensitive. Any other object, null
	/// included, gives -1, so this entry sorts before it.
	/// </summary>
	public int CompareTo(object obj)
	{
		RssMainViewCategory cat = obj as RssMainViewCategory;
		return cat != null ? fTitle.CompareTo(cat.fTitle) : -1;
	}
}
}
