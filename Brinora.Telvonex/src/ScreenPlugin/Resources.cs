/*
 * Provides lazily created singletons for this plugin's image and string resources, reached only
 * through INSTANCE and INST because their constructors are private. Both Initialize overrides are
 * empty.
 */
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.ScreenPlugin
{
	class Resources 
	{
		public Resources()
		{
		}	
	}
	
	internal class ImageResources : AbstractImageResources
	{
		private static ImageResources gInstance;
		
		/// <summary>
		/// Evaluates to "Brinora.Telvonex.ScreenPlugin.Resources.images.", because it is built from
		/// the full name of Resources in this namespace.
		/// </summary>
		private static readonly string ICON_PACKAGE = typeof(Resources).FullName + ".images.";
		
		public static ImageResources INSTANCE
		{
			get
			{
				if (gInstance == null) gInstance = new ImageResources();
				return gInstance;
			}
		}
		
		#region Constructor

	    private ImageResources() {}
		#endregion

		protected override void Initialize()
		{
		}
	}
	
	internal class StringResources : AbstractStringResources
	{
		private static StringResources gInstance;
		
		public static StringResources INST
		{
			get
			{
				if (gInstance == null) gInstance = new StringResources();
				return gInstance;
			}
		}

		#region Constructor

	    private StringResources() {}
		#endregion

		protected override void Initialize()
		{
		}
	}	
}
