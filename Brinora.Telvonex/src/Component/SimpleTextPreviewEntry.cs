/*
 * Supplies a component preview with one line of text and empty icons. LineTextAt returns the
 * stored text for index 0 and an empty string for any other index, and AdditionalInfoText is
 * always empty.
 */
using System.Drawing;

using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component
{
	public class SimpleTextPreviewEntry : IComponentPreviewEntry
	{
		private string fText;
		public SimpleTextPreviewEntry(string text)
		{
			fText = text;
		}

		#region IComponentPreviewEntry Members

		public Image Icon
		{
			get
			{
				return AbstractImageResources.EMPTY_IMAGE;
			}
		}

		public Image SecondaryIcon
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
				return 1;
			}
		}
		public string AdditionalInfoText
		{
			get
			{
				return "";
			}
		}

		public string LineTextAt(int index)
		{
			if(index == 0)
                return fText;
            
			return "";
		}

		#endregion
	}
}
