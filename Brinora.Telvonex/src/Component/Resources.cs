/*
 * Provides lazily created singletons for the component's image and string resources. Both override
 * Initialize with an empty body. Resources itself is empty and supplies the type name for the icon
 * prefix.
 */
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component
{
	class Resources
	{
		public Resources() {}
	}

	class ImageResources : AbstractImageResources
	{
		/// <summary>
		/// Resource-name prefix, which works out to "Brinora.Telvonex.Component.Resources.images.".
		/// </summary>
		static private readonly string ICON_PACKAGE  = typeof(Resources).FullName + ".images.";

		static ImageResources gInstance;

		static public ImageResources INSTANCE
		{
			get
			{
				// Created on first access; later reads return that same instance.
				if (gInstance == null) gInstance = new ImageResources();
				return gInstance;
			}
		}

		private ImageResources()
		{
		}

		protected override void Initialize()
		{			
		}
	}

	class StringResources : AbstractStringResources
	{
		static StringResources gInstance;

		public static StringResources INST
		{
			get
			{
				if (gInstance == null) gInstance = new StringResources();
				return gInstance;
			}
		}

		private StringResources()
		{
		}

		protected override void Initialize()
		{
		}
	}
}
