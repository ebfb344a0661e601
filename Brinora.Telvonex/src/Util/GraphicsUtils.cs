using System.Drawing;
using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Util
{
	/// <summary>
	/// A measuring surface for layout code that runs outside a paint.
	/// </summary>
	public class GraphicsUtils
	{
		public static readonly SmartGraphics GRAPHICS = SmartGraphics.FromImage(new Bitmap(1, 1));
	}
}
