namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the interface of the doc line tag detector
	/// </summary>
	public interface ISmartDocLineTagDetector
	{
		/// <summary>
		/// detect tags with in a character iterable object
		/// </summary>
		ISmartDocLineTag[] DetectTags(char[] text, int startIdx, int endIdx);
		/// <summary>
		/// detect one tag with in a character iterable object
		/// </summary>
		ISmartDocLineTag DetectTag(char[] text, int startIdx, int endIdx);
	}
}
