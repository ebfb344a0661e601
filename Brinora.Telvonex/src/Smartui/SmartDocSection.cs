/*
 * One section of a document shown by SmartDocControl: a run of text in its colours, or an image
 * on a line of its own.
 */
using System.Drawing;

namespace Brinora.Telvonex.Smartui
{
	public enum DocSectionType
	{
		TEXT = 0,
		IMAGE = 1
	}

	public class SmartDocSection
	{
		private string fContent = "";
		private Color fForeColor = Color.Black;
		private Color fBackColor = Color.White;
		private Image fImage;
		private DocSectionType fType = DocSectionType.TEXT;

		public SmartDocSection()
		{
		}

		public SmartDocSection(string content, Color foreColor, Color backColor)
		{
			Content = content;
			fForeColor = foreColor;
			fBackColor = backColor;
		}

		public SmartDocSection(Image image)
		{
			fImage = image;
			fType = DocSectionType.IMAGE;
		}

		public string Content
		{
			get { return fContent; }
			set { fContent = (value == null) ? "" : value; }
		}

		public Color ForeColor
		{
			get { return fForeColor; }
			set { fForeColor = value; }
		}

		public Color BackColor
		{
			get { return fBackColor; }
			set { fBackColor = value; }
		}

		public Image Image
		{
			get { return fImage; }
		}

		public DocSectionType Type
		{
			get { return fType; }
		}
	}
}
