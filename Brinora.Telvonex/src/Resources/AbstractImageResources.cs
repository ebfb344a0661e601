/*
 * Supplies images by key from embedded PNG resources, loading each one on first request and
 * caching the result. Each instance keeps its own table, filled by a subclass through Add during
 * Initialize, and falls back to a process-wide table of shared icons registered in the static
 * constructor. Both tables hold a resource path until the first Get, which swaps in the decoded
 * image. Any missing or undecodable image comes back as the shared EMPTY_IMAGE, so callers test
 * with IsEmpty rather than for null. Gray copies are built once per key for each instance, and
 * magenta is kept in them as the colour key that MASK_IMG_ATTR draws as transparent.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Drawing.Imaging;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Resources
{
	/// <summary>
	/// Base class for image resources, loaded lazily from embedded manifest resources
	/// </summary>
	public abstract class AbstractImageResources 
	{
		/// <summary>
		/// Shared sentinel returned for every missing or failed image; IsEmpty recognises it by
		/// reference.
		/// </summary>
		public readonly static Bitmap EMPTY_IMAGE = new Bitmap(1, 1);
		public readonly static Bitmap BLANK_IMAGE_16_16 = new Bitmap(16,16);
		public readonly static Bitmap BLANK_IMAGE_8_8 = new Bitmap(8,8);
		public readonly static Bitmap BLACK_IMAGE_10_10 = new Bitmap(10,10);
		/// <summary>
		/// Drawing through MASK_IMG_ATTR skips magenta pixels and drawing through
		/// MASK_IMG_WHITE_ATTR skips white ones; the static constructor sets both colour keys.
		/// </summary>
		public readonly static ImageAttributes MASK_IMG_ATTR = new ImageAttributes();
		public readonly static ImageAttributes MASK_IMG_WHITE_ATTR = new ImageAttributes();
		public readonly static Font DEFAULT_CANVAS_FONT
			= new Font(FontFamily.GenericSansSerif, 9.0f, FontStyle.Regular);
		public readonly static Font DEFAULT_CANVAS_FONT_BOLD
			= new Font(FontFamily.GenericSansSerif, 9.0f, FontStyle.Bold);
		/// <summary>
		/// Pixel heights and the menu width are measured once in the static constructor, after the
		/// fonts above are created.
		/// </summary>
		public readonly static int DEFAULT_CANVAS_FONT_HEIGHT;
		public readonly static Font DEFAULT_MENU_FONT
			= new Font(FontFamily.GenericSansSerif, 9.0f, FontStyle.Regular);
		public readonly static Font DEFAULT_MENU_FONT_BOLD
			= new Font(FontFamily.GenericSansSerif, 9.0f, FontStyle.Bold);
		public readonly static int DEFAULT_MENU_FONT_HEIGHT;
		public readonly static int DEFAULT_MENU_FONT_WIDTH;
		public readonly static Font DEFAULT_DLG_FONT
			= new Font(FontFamily.GenericSansSerif, 9.0f, FontStyle.Regular);
		public readonly static Font DEFAULT_DLG_FONT_BOLD
			= new Font(FontFamily.GenericSansSerif, 9.0f, FontStyle.Bold);
		public readonly static int DEFAULT_DLG_FONT_HEIGHT;
		/// <summary>
		/// Process-wide table of shared images: each key holds a resource path string until it is
		/// first requested, then the loaded Image.
		/// </summary>
		private readonly static Hashtable gImages = new Hashtable(40);
		/// <summary>
		/// Prefix of embedded resource names, built from GlobalResources' full type name; the file
		/// misc.pic.png is looked up as this prefix followed by misc.pic.png.
		/// </summary>
		private readonly static string RESOURCE_PATH = typeof(GlobalResources).FullName + ".images.";
		/// <summary>
		/// Per-instance table filled by subclasses through Add, using the same path-then-bitmap
		/// scheme as gImages.
		/// </summary>
		private Hashtable fImages;
		/// <summary>
		/// Per-instance cache of gray copies, keyed the same way as fImages.
		/// </summary>
		private Hashtable fGrayScaled;
		static AbstractImageResources ()
        {
			MASK_IMG_ATTR.SetColorKey (Color.Magenta, Color.Magenta);
			MASK_IMG_WHITE_ATTR.SetColorKey(Color.White, Color.White);

			DEFAULT_CANVAS_FONT_HEIGHT = StringUtils.MeasureFontHeight(DEFAULT_CANVAS_FONT);
			DEFAULT_MENU_FONT_HEIGHT = StringUtils.MeasureFontHeight(DEFAULT_MENU_FONT);
			DEFAULT_MENU_FONT_WIDTH = StringUtils.MeasureChar('-', DEFAULT_MENU_FONT).Width;
			DEFAULT_DLG_FONT_HEIGHT = StringUtils.MeasureFontHeight(DEFAULT_DLG_FONT);

            // Keys must be unique, because Hashtable.Add throws on a duplicate and the type
            // initializer would then fail.
            AbstractImageResources.AddStatic(
				"CONTACT",	RESOURCE_PATH + "contact.png");
			AbstractImageResources.AddStatic(
				"MOCHAT", RESOURCE_PATH + "mochat.png");
			AbstractImageResources.AddStatic(
				"UNAPPR", RESOURCE_PATH + "unapproved.png");
			AbstractImageResources.AddStatic(
				"TELVONEX_ICON", RESOURCE_PATH + "telvoNex.png");
			AbstractImageResources.AddStatic(
				"ICON_CHECKED",	RESOURCE_PATH + "misc.checked.png");
			AbstractImageResources.AddStatic(
				"ICON_UNCHECKED",	RESOURCE_PATH + "misc.unchecked.png");
			AbstractImageResources.AddStatic(
				"IND_MENU", RESOURCE_PATH + "menu.menu.png");
			AbstractImageResources.AddStatic(
				"IND_BACK", RESOURCE_PATH + "menu.menuback.png");
			AbstractImageResources.AddStatic(
				"IND_DOWN", RESOURCE_PATH + "menu.menudown.png");
			AbstractImageResources.AddStatic(
				"IND_HOME", RESOURCE_PATH + "menu.menuhome.png");
			AbstractImageResources.AddStatic(
				"IND_KEYBOARD", RESOURCE_PATH + "menu.keyboard.png");
			AbstractImageResources.AddStatic(
				"IND_EXIT", RESOURCE_PATH + "menu.menuexit.png");
			AbstractImageResources.AddStatic(
				"IND_HIDEIND",	RESOURCE_PATH + "menu.menuhideInd.png");
			AbstractImageResources.AddStatic(
				"IND_SHOWIND",	RESOURCE_PATH + "menu.menushowInd.png");
			AbstractImageResources.AddStatic(
				"PIC",				RESOURCE_PATH + "misc.pic.png");
		}
		//--------------------------------------------------------------------
		private static void AddStatic(object key, object value)
		{
			gImages.Add (key, value);
		}
		
		//--------------------------------------------------------------------
		private static Image GetStatic(object key)
		{
			if(key == null)
				return EMPTY_IMAGE;
			object o = gImages[key];
			if(o == null)
				return EMPTY_IMAGE;
			else if(o is string)
			{
				// The entry is still a path, so the image is decoded now. A missing resource
				// returns EMPTY_IMAGE without caching, so it is looked up again next time, while a
				// decode failure is cached as EMPTY_IMAGE and is not retried.
				Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream((string)o);
				if(s == null)
					return EMPTY_IMAGE;
				Image img;
				try {
					img = new Bitmap(s);
					if(img == null)
						img = EMPTY_IMAGE;
				} catch(Exception) {
					img = EMPTY_IMAGE;
				}
				// Replacing the path with the image makes every later call return this same
				// object.
				gImages.Remove(key);
				gImages.Add(key, img);
				return img;
			}
			else if(o is Image)
				return (Image)o;
			else
				return EMPTY_IMAGE;
		}
		
		//--------------------------------------------------------------------
		protected abstract void Initialize();
		
		//--------------------------------------------------------------------
		protected AbstractImageResources ()
		{
			// The tables are created before Initialize so the subclass can call Add from it;
			// Initialize runs before the body of the derived constructor.
			fImages = new Hashtable(30);
			fGrayScaled = new Hashtable(10);
			Initialize();
		}

		//--------------------------------------------------------------------
		~AbstractImageResources()
		{
			Dispose ();
		}
		
		//--------------------------------------------------------------------
		public static bool IsEmpty(Image image)
		{
			// Compares by reference, so only the shared sentinel counts as empty, not any other
			// 1x1 bitmap.
			return (image == null || (object)image == (object)EMPTY_IMAGE);
		}
		
		//--------------------------------------------------------------------
		public static bool IsBlank(Image image)
		{
			return (
				(object)image == (object)BLANK_IMAGE_16_16 
				|| (object)image == (object)BLANK_IMAGE_8_8
				|| (object)image == (object)BLACK_IMAGE_10_10);
		}
		//--------------------------------------------------------------------
		public Bitmap GetGrayScale(object key)
		{
			Bitmap bmp = Get(key);
			if(!IsEmpty(bmp))
			{
				if(!fGrayScaled.ContainsKey(key))
				{
					// Magenta is written into the new bitmap and read back, so the comparison
					// below uses magenta as this bitmap stores it; matching source pixels stay
					// magenta and remain transparent under MASK_IMG_ATTR.
					Bitmap bmp2 = new Bitmap(bmp.Width, bmp.Height);
					bmp2.SetPixel(0,0,Color.Magenta);
					Color emptyColor = bmp2.GetPixel(0,0);
					for(int i = 0; i < bmp.Width; i++)
					{
						for(int j = 0; j < bmp.Height; j++)
						{
							Color c = bmp.GetPixel(i,j);
							if(c == emptyColor)
							{
								bmp2.SetPixel(i, j, Color.Magenta);
							}
							else
							{
								// The weights sum to 1024, so the shift divides by 1024. For
								// R=100, G=50, B=200 the sum is 84050, which gives 82; white stays
								// 255.
								byte grayVal = (byte)((c.B * 117 + c.G * 601 + c.R * 306) >> 10);
								bmp2.SetPixel(i, j, Color.FromArgb(grayVal, grayVal, grayVal));
							}
						}
					}
					fGrayScaled.Add(key, bmp2);
				}
				return (Bitmap)fGrayScaled[key];
			}
			else
				return EMPTY_IMAGE;
		}
		
		//--------------------------------------------------------------------
		public Bitmap Get(object key)
		{
			if(key == null)
				return EMPTY_IMAGE;
			object o = fImages[key];
			if(o == null)
				o = GetStatic(key);
			if(o == null)
				return EMPTY_IMAGE;
			if(o is string)
			{
				Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream((string)o);
				if(s == null)
					return EMPTY_IMAGE;
				Bitmap bmp;
				try {
					bmp = new Bitmap(s);
					if(bmp == null)
						bmp = EMPTY_IMAGE;
				} catch(Exception) {
					bmp = EMPTY_IMAGE;
				}
				fImages.Remove(key);
				fImages.Add(key, bmp);
				return bmp;
			}
			else if(o is Bitmap)
				return (Bitmap)o;
			else
				return EMPTY_IMAGE;
		}
		
		//--------------------------------------------------------------------
		protected void Add(string key, object value)
		{
			// Registers a resource path or a ready Bitmap; Get yields EMPTY_IMAGE for any other
			// value, and Hashtable.Add throws if the key is already present.
			fImages.Add (key, value);
		}

		//--------------------------------------------------------------------
		public void Dispose()
		{
			// Only images held in this instance's table are disposed; once the table is cleared, a
			// later Get for one of its keys falls back to the shared table.
			foreach (object o in fImages.Values)
			{
				if(o is Image)
					((Image)o).Dispose();
			}
			fImages.Clear();
		}
		
		//--------------------------------------------------------------------
	}
}
