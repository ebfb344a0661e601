namespace Brinora.Telvonex.Util
{
	using Brinora.Telvonex.Smartui;
    using System.Drawing;
    using System.Drawing.Imaging;

    /// <summary>
    /// The class provides some utility methods to draw images.
    /// </summary>
    public class ImageUtils
    {
        
        public static void DrawImage(SmartGraphics g, Image image, int x, int y, ImageAttributes imageAttr)
        {
            DrawImage(g, image, x, y, image.Width, image.Height, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttr, false);
        }
        
        /// <summary>
        /// Draws the specified Image, using its original physical size, at the 
        /// location specified by a coordinate pair.
        /// </summary>
        /// <param name="g">The graphics that will be drawn.</param>
		/// <param name="image">The Image to draw.</param>
		/// <param name="x">The x-coordinate of the upper-left corner of the drawn image.</param>
		/// <param name="y">The y-coordinate of the upper-left corner of the drawn image.</param>
		/// <param name="width">The width to draw the image.</param>
		/// <param name="height">The height to draw the image.</param>
		/// <param name="imageAttr">
		/// <code>ImageAttributes</code> that specify the recolor and gamma information
		/// for this Image.
		/// </param>
		/// <param name="hAlign">Defines horizontal alignment when the image is smaller than specified [<code>width</code> and <code>height</code>]</param>
		/// <param name="vAlign">Defines vertical alignment when the image is smaller than specified [<code>width</code> and <code>height</code>]</param>
		/// <param name="stretch">
		/// Allow that if the image appears smaller than
		/// specified [<code>width</code> and <code>height</code>], the image is stretched.(the ratio of source image
		/// is changed)
		/// </param>
        public static void DrawImage(SmartGraphics g, Image image, int x, int y, int width, int height,
			                         ImageAttributes imageAttr,
			                         HAlign hAlign, VAlign vAlign, bool stretch)
        {
            DrawImage(g, image, x, y, width, height, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttr, hAlign, vAlign, stretch);
        }

		/// <summary>
		/// Draws the specified Image, using its original physical size, at the 
		/// location specified by a coordinate pair.
		/// </summary>
		/// <param name="g">The graphics that will be drawn.</param>
		/// <param name="image">The Image to draw.</param>
		/// <param name="x">The x-coordinate of the upper-left corner of the drawn image.</param>
		/// <param name="y">The y-coordinate of the upper-left corner of the drawn image.</param>
		/// <param name="width">The width to draw the image.</param>
		/// <param name="height">The height to draw the image.</param>
		/// <param name="imageAttr">
		/// <code>ImageAttributes</code> that specify the recolor and gamma information
		/// for this Image.
		/// </param>
		/// <param name="stretch">
		/// Allow that if the image appears smaller than
		/// specified [<code>width</code> and <code>height</code>], the image is stretched.(the ratio of source image
		/// is changed)
		/// </param>
		public static void DrawImage(SmartGraphics g, Image image, int x, int y, int width, int height,
			                         int srcX, int srcY, int srcWidth, int srcHeight, GraphicsUnit srcUnit,
			                         ImageAttributes imageAttr,
			                         bool stretch)
		{
			if (!stretch)
			{
				width = image.Width;
				height = image.Height;
			}
			g.DrawImage(image, new Rectangle(x, y, width, height),
			            srcX, srcY, srcWidth, srcHeight,
			            srcUnit, imageAttr);
		}

		/// <summary>
		/// Draws the specified Image, using its original physical size, at the 
		/// location specified by a coordinate pair.
		/// </summary>
		/// <param name="g">The graphics that will be drawn.</param>
		/// <param name="image">The Image to draw.</param>
		/// <param name="x">The x-coordinate of the upper-left corner of the drawn image.</param>
		/// <param name="y">The y-coordinate of the upper-left corner of the drawn image.</param>
		/// <param name="width">The width to draw the image.</param>
		/// <param name="height">The height to draw the image.</param>
		/// <param name="imageAttr">
		/// <code>ImageAttributes</code> that specify the recolor and gamma information
		/// for this Image.
		/// </param>
		/// <param name="hAlign">Defines horizontal alignment when the image is smaller than specified [<code>width</code> and <code>height</code>]</param>
		/// <param name="vAlign">Defines vertical alignment when the image is smaller than specified [<code>width</code> and <code>height</code>]</param>
		/// <param name="stretch">
		/// Allow that if the image appears smaller than
		/// specified [<code>width</code> and <code>height</code>], the image is stretched.(the ratio of source image
		/// is changed)
		/// </param>
		public static void DrawImage(SmartGraphics g, Image image, int x, int y, int width, int height,
			                         int srcX, int srcY, int srcWidth, int srcHeight, GraphicsUnit srcUnit,
			                         ImageAttributes imageAttr,
			                         HAlign hAlign, VAlign vAlign, bool stretch)
		{
			int xx = x;
			int yy = y;
			
			switch (hAlign)
			{
				case HAlign.LEFT:	break;
				case HAlign.RIGHT:	xx = x + (width - image.Width); break;
				case HAlign.CENTER:	xx = x + ((width - image.Width) >> 1); break;
			}
			
			switch (vAlign)
			{
				case VAlign.TOP:	break;
				case VAlign.BOTTOM:	yy = y + (height - image.Height); break;
				case VAlign.CENTER:	yy = y + ((height - image.Height) >> 1); break;
			}
			DrawImage(g, image, xx, yy, width, height,
			          srcX, srcY, srcWidth, srcHeight, srcUnit,
			          imageAttr,
			          stretch);
		}

		public static void DrawCenteredGradientVertical(SmartGraphics g, int x, int y, int width, int height,
                                      Color color1, Color color2,
                                      int percent)
		{
			DrawGradientVertical(g, x, y, width, height>>1, color1, color2, percent);
			DrawGradientVertical(g, x, y+(height>>1)-2, width, (height>>1)+2, color2, color1, 128-percent);
		}

        public static void DrawGradientVertical(SmartGraphics g, int x, int y, int width, int height,
                                      Color color1, Color color2,
                                      int percent)
        {
			Pen pen = null;
            Color color3 = Color.FromArgb(
                    (color1.R + color2.R) / 2,
                    (color1.G + color2.G) / 2,
                    (color1.B + color2.B) / 2);

            int r = color1.R;
            int g_ = color1.G;
            int b = color1.B;

            // first one
            int rstep = 0;
            int gstep = 0;
            int bstep = 0;
            int half = height >> 1;
            if (height > 0)
            {
                half = (height * percent) >> 7;
                rstep = (color3.R - color1.R) / System.Math.Max(half, 1);
                gstep = (color3.G - color1.G) / System.Math.Max(half, 1);
                bstep = (color3.B - color1.B) / System.Math.Max(half, 1);
            }
            for (int i = 0; i < half; i++)
            {
                pen = new Pen(Color.FromArgb(r, g_, b));
                g.DrawLine(pen, x, y + i, x + width, y + i);
				pen.Dispose();
                r += rstep; g_+= gstep; b += bstep;
            }

            // second one
            int half2 = height >> 1;
            if (height > 0)
            {
                half2 = height - half;
                rstep = (color2.R - color3.R) / System.Math.Max(half2, 1);
                gstep = (color2.G - color3.G) / System.Math.Max(half2, 1);
                bstep = (color2.B - color3.B) / System.Math.Max(half2, 1);
            }
            r = color3.R;
            g_ = color3.G;
            b = color3.B;

            for (int i = half; i < height; i++)
            {
                pen = new Pen(Color.FromArgb(r, g_, b));
                g.DrawLine(pen, x, y + i, x + width, y + i);
				pen.Dispose();
                r += rstep; g_+= gstep; b += bstep;
            }
        }
    }
}
