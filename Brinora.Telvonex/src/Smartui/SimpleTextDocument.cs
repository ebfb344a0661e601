/*
 * Presents a plain string as a document with one section, using the colors Black and White. Null
 * text is stored as an empty string.
 */
namespace Brinora.Telvonex.Smartui
{
	public class SimpleTextDocument : ISmartDocument
	{
		private string fText;
		
		public SimpleTextDocument(string text)
		{
			fText = text == null ? "" : text;
		}
		
		#region Implementation of ISmartDocument
		
		SmartDocSection[] ISmartDocument.GetDocSection()
		{
			// A new one-element array is built on each call.
			SmartDocSection[] sections = new SmartDocSection[1];
			
			sections[0] = new SmartDocSection(fText, System.Drawing.Color.Black, System.Drawing.Color.White);
			
			return sections;
		}
		
		int ISmartDocument.HeaderSectionIdx
		{
			get
			{
				// Index 0 refers to the only section there is.
				return 0;
			}
		}

		public bool SectionImmutable
		{
			get
			{
				return true;
			}
		}

		#endregion
	}
}
