namespace Brinora.Telvonex.Smartui
{
	using System;
	using System.Drawing;

	/// <summary>
	/// the interface of a list view entry item
	/// </summary>
	public interface ISmartListEntry : IComparable
	{
		/// <summary>
		/// the image icon shown at the left of the line text region
		/// </summary>
		Image Icon { get; }
		/// <summary>
		/// the image icon shown at the right of the line text region
		/// </summary>
		Image SecondaryIcon { get; }
		/// <summary>
		/// the number of lines the entrie has
		/// </summary>
		int NumOfTextLines { get; }
		/// <summary>
		/// returns the text content of the specified line
		/// </summary>
		string LineTextAt(int index);
		/// <summary>
		/// the color of the string content of the specified line
		/// </summary>
		Color LineForeColorAt(int index);
		/// <summary>
		/// the addtioanl information shown at the bottom middle of an entry
		/// </summary>
		string AdditionalInfoText { get; }
		/// <summary>
		/// the addtioanl information text color shown at the bottom middle of an entry
		/// </summary>
		Color AdditionalInfoForeColor { get; }
		/// <summary>
		/// whether the entry is checkable
		/// </summary>
		bool IsCheckable { get; }
	}
}
