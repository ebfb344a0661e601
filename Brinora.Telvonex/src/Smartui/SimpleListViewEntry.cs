/*
 * Models a plain list row that shows one line of text, no icons, black text, no extra info and no
 * checkbox. Rows of this type sort by their text.
 */
using System;
using System.Drawing;

using Brinora.Telvonex.Resources;


namespace Brinora.Telvonex.Smartui {
	public class SimpleListViewEntry : ISmartListEntry, IComparable {
	
		private string fText;
		
		public SimpleListViewEntry(string text)
		{
			// A null argument is stored as an empty string, so fText is never null and CompareTo
			// can always call CompareTo on it.
			fText = (text == null) ? "" : text;
		}
		
		public Image Icon 
		{
			get { 
				return AbstractImageResources.EMPTY_IMAGE;
			}
		}
		
		public Image SecondaryIcon 
		{
			get { 
				return AbstractImageResources.EMPTY_IMAGE;
			}
		}
		
		public int NumOfTextLines
		{
			get {
				return 1;
			}
		}
		
		/// <summary>
		/// There is only one line, so index is ignored and every index returns the same text.
		/// </summary>
		public string LineTextAt(int index)
		{
			return fText;
		}
		
		public Color LineForeColorAt(int index) 
		{
			return Color.Black;
		}
		
		public string AdditionalInfoText
		{
			get {
				return "";
			}
		}
		
		public Color AdditionalInfoForeColor { 
			get {
				return Color.Black;
			}
		}
		
		public bool IsCheckable
		{
			get {
				return false;
			}
			
		}

		
		/// <summary>
		/// Rows compare by ordinal culture-aware string order of their text, and any object that is
		/// not a SimpleListViewEntry is treated as equal and returns 0.
		/// </summary>
		public int CompareTo(Object obj)
		{
			SimpleListViewEntry e = obj as SimpleListViewEntry;
			if (e != null) return fText.CompareTo(e.fText);
			return 0;
		}
		
	}

}
