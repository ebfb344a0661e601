using System.Drawing;

namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// An inline tag (such as a smiley) of a document line; EndIdx is inclusive, as the callers
	/// read it.
	/// </summary>
	public class SmartDocLineTag : ISmartDocLineTag
	{
		public static readonly ISmartDocLineTag[] EmptyTagArr = new ISmartDocLineTag[0];

		private readonly int fStartIdx;
		private readonly int fEndIdx;
		private readonly Image fImage;

		public SmartDocLineTag(int startIdx, int endIdx, Image image)
		{
			fStartIdx = startIdx;
			fEndIdx = endIdx;
			fImage = image;
		}

		public int StartIdx
		{
			get { return fStartIdx; }
		}

		public int EndIdx
		{
			get { return fEndIdx; }
		}

		public Image Image
		{
			get { return fImage; }
		}
	}
}
