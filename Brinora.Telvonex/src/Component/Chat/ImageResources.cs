/*
 * Maps chat image keys to embedded resource names and exposes one lazily created instance each of
 * the image and string tables. Each name is the full name of the empty Resources class plus
 * ".images." and a file name. The string table registers no entries of its own.
 */
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Native;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Logging;

namespace Brinora.Telvonex.Component.Chat
{
    /// <summary>
    /// Has no members; only its full name is used, to build the resource prefix.
    /// </summary>
    class Resources
    {
    }

    class ImageResources : AbstractImageResources
	{
		/// <summary>
		/// Evaluates to "Brinora.Telvonex.Component.Chat.Resources.images.", so "_icon.png" becomes
		/// "Brinora.Telvonex.Component.Chat.Resources.images._icon.png".
		/// </summary>
		private static  readonly string ICON_PACKAGE = typeof(Resources).FullName+".images.";
		
		private static ImageResources gInstance = null;
		
		/// <summary>
		/// Built on first read; every later read returns that same instance.
		/// </summary>
		public static ImageResources INST
		{
			get
			{
				if (gInstance == null)
					gInstance = new ImageResources();
				return gInstance;
			}
		}
		
		private ImageResources() : base()
		{
		}
		
		protected override void Initialize()
		{
			Add("_ICON",ICON_PACKAGE + "_icon.png");
			Add("_IND",ICON_PACKAGE + "_ind.png");
			Add("_IND_G",ICON_PACKAGE + "_ind_g.png");
			Add("GTALK",ICON_PACKAGE + "google.png");
			Add("ICQ",ICON_PACKAGE + "google.png");
			Add("JABBER",ICON_PACKAGE + "jabber.png");
			Add("MSN",ICON_PACKAGE + "msn.png");
			Add("SMILEYS",ICON_PACKAGE + "smileys.png");
			Add("YAHOO",ICON_PACKAGE + "yahoo.png");
            Add("AWAY", ICON_PACKAGE + "away.png");
            Add("BUSY",ICON_PACKAGE + "busy.png");
            Add("QQ", ICON_PACKAGE + "qq.png");
		}
	}

	class StringResources : AbstractStringResources
	{
		private static StringResources gInstance = null;
		
		public static StringResources  INST
		{
			get 
			{
				if (gInstance == null)
					gInstance = new StringResources();
				return gInstance;
			}
		}
		
		private StringResources() : base()
		{
		}
		
		protected override void Initialize()
		{
		}
	}   

}
