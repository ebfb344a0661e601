namespace Brinora.Telvonex.Smartui
{
	using System.Drawing;

	/// <summary>
	/// the tag to be outputed by the defined smart doc line tag detector
	/// </summary>
	public interface ISmartDocLineTag
	{
		/// <summary>
		/// the starting index of the tag, inclusively
		/// </summary>
		int StartIdx { get; }
		/// <summary>
		/// the ending index of the tag, inclusively
		/// </summary>
		int EndIdx { get; }
		/// <summary>
		/// the image corresponding to the tag, it can be null
		/// </summary>
		Image Image { get; }
	}
}
