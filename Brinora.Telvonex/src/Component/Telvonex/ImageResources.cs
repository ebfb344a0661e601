/*
 * Provides one shared ImageResources object, built on first access through INSTANCE; its
 * Initialize override does nothing.
 */
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Net.MoNet;


using Brinora.Telvonex.Util;
using Brinora.Telvonex.Resources;


namespace Brinora.Telvonex.Component.Telvonex { 
	internal class ImageResources : AbstractImageResources {
		
		private static readonly string ICON_PACKAGE = typeof(Resources).FullName + ".images."; 
		private static ImageResources gInstance;
		
		static ImageResources() {
		}
		public static ImageResources INSTANCE {
			get {
				// Built lazily on the first read, and every later read returns that same object.
				if (gInstance == null) gInstance = new ImageResources();
				return gInstance;
			}
		}
		
		private ImageResources()
                {
			
		}

		protected override void Initialize(){
			
		}
	}
}
