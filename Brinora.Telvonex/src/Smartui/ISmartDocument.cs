namespace Brinora.Telvonex.Smartui
{
	/// <summary>
	/// the interface to be realized by a smart document 
	/// </summary>
	/// <remarks>
	/// a smart document can be edited within a smatui editor,
	/// </remarks>
	public interface ISmartDocument
	{
		/// <summary>
		/// whether the underlying section objedt is immutable
		/// </summary>
		bool SectionImmutable { get; }
		/// <summary>
		/// return the sections of the document as an array 
		/// </summary>
		SmartDocSection[] GetDocSection();
		/// <summary>
		/// the index of the header section
		/// </summary>
		int HeaderSectionIdx { get; }
	}
}
