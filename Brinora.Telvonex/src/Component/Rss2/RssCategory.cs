/*
 * A category of the server's feed directory: its ID (sent back to list its feeds), its name and the
 * number of feeds in it, as a list entry of CategoryListView.
 */
using System.Drawing;
using System.IO;
using Brinora.Telvonex.IO;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Rss2
{
	public class RssCategory : ISmartListEntry
	{
		private int fID;
		private string fName = "";
		private int fNumOfFeeds;

		public int ID
		{
			get { return fID; }
		}

		public string Name
		{
			get { return fName; }
		}

		public int NumOfFeeds
		{
			get { return fNumOfFeeds; }
		}

		// Int32 id, u8-str name, Int32 number of feeds.
		public void FromNetworkStream(Stream stream)
		{
			MoBinaryReader reader = new MoBinaryReader(stream);
			fID = reader.ReadInt32();
			fName = reader.ReadUTF8WithByteLen();
			fNumOfFeeds = reader.ReadInt32();
		}

		#region ISmartListEntry Members
		public Image Icon
		{
			get { return ImageResources.INSTANCE.Get("GLOBE"); }
		}

		public Image SecondaryIcon
		{
			get { return Brinora.Telvonex.Resources.AbstractImageResources.EMPTY_IMAGE; }
		}

		public int NumOfTextLines
		{
			get { return 1; }
		}

		public string LineTextAt(int index)
		{
			return index == 0 ? fName : "";
		}

		public Color LineForeColorAt(int index)
		{
			return Color.Black;
		}

		public string AdditionalInfoText
		{
			get { return "(" + fNumOfFeeds + ")"; }
		}

		public Color AdditionalInfoForeColor
		{
			get { return Color.Black; }
		}

		public bool IsCheckable
		{
			get { return false; }
		}
		#endregion

		public int CompareTo(object obj)
		{
			RssCategory cat = obj as RssCategory;
			return cat != null ? fName.CompareTo(cat.fName) : -1;
		}
	}
}
