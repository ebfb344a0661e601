/*
 * Provides the single image resource instance for this namespace, created lazily on first access
 * to INSTANCE. A static constructor fixes the image resource name prefix once, before any instance
 * exists. The required Initialize step is empty.
 */
using System.Drawing.Imaging;

using Brinora.Telvonex;
using Brinora.Telvonex.Resources;
namespace Brinora.Telvonex.Core
{
	class ImageResources : AbstractImageResources
	{
		//*******************************************************************************
		// Constants
		//*******************************************************************************
		
		private static readonly string ICON_PACKAGE;

		//*******************************************************************************
		// static functions
		//*******************************************************************************
		static ImageResources()
		{
			// Built from the Resources type's full name, which gives
			// "Brinora.Telvonex.Core.Resources.images.".
			ICON_PACKAGE = typeof(Resources).FullName + ".images.";
		}

		//*******************************************************************************
		// public static functions
		//*******************************************************************************
		public static ImageResources INSTANCE
		{
			get
			{
				// Created on first access and reused after that. Because the constructor is
				// private, this property is the only way to get an instance.
				if (gInstance == null)
					gInstance = new ImageResources();
				return gInstance;
			}
		}

		//*******************************************************************************
		// Constructor
		//*******************************************************************************
		private ImageResources()
		{
		}

		//*******************************************************************************
		// abstract functions implementation
		//*******************************************************************************
		protected override void Initialize()
		{
		}		
		//*******************************************************************************
		// Attributes
		//*******************************************************************************
		static private ImageResources gInstance = null;
	}

}
