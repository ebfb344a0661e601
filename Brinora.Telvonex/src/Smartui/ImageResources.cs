/*
 * Holds image and string resources for the widget toolkit as lazily created singletons. Their
 * Initialize overrides load nothing.
 */
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui.CustContrl;

namespace Brinora.Telvonex.Smartui 
{
	class Resources
	{	
		public Resources() {
		}
	}
	
	class ImageResources: AbstractImageResources
	{
		/// <summary>
		/// Built from the Resources type name, so the prefix is
		/// "Brinora.Telvonex.Smartui.Resources.images.".
		/// </summary>
		private static readonly string ICON_PACKAGE = (typeof(Resources)).FullName + ".images.";
		
		private static ImageResources gInstance;

		/// <summary>
		/// Hides the base INSTANCE with `new`. The instance is created on the first read and reused
		/// afterwards.
		/// </summary>
		public static new ImageResources INSTANCE { 
			get {
				if (gInstance == null) gInstance = new ImageResources();
				return gInstance;
			}
		}
		
		private ImageResources()
		{
			
		}
		
		override protected void Initialize()
		{
			
		}
	}

	class StringResources: AbstractStringResources
	{
		private static StringResources gInstance;

		/// <summary>
		/// Created on the first read and reused afterwards, like ImageResources.INSTANCE.
		/// </summary>
		public static StringResources INST { 
			get {
				if (gInstance == null) gInstance = new StringResources();
				return gInstance;
			}
		}
		
		private StringResources()
		{
		}
		
		
		override protected void Initialize()
		{

		}
		
	}
}
