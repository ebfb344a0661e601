/*
 * Declares the networking library's resource singletons, each created on first access. Neither one
 * registers any images or strings. Any image names would be rooted at the full name of the empty
 * Resources class plus .images.
 */
using System;
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Net
{ 
    class Resources
    {
        public Resources()
        {
        }
    }
    
    /**
     * Image Resource
     */ 
    class ImageResources : AbstractImageResources
    { 
        /// <summary>
        /// Renaming or moving Resources changes this prefix for every image added later.
        /// </summary>
        private static readonly string ICON_PACKAGE = typeof(Resources).FullName + ".images.";
        private static ImageResources gInstance = null;
        public static ImageResources INSTANCE
        { 
            get { if (gInstance == null) gInstance = new ImageResources(); return gInstance;}
        }

        private ImageResources()
        { 
        }

        protected override void Initialize()
        { 
        }
    }
 
    /**
     * String Resource
     */ 
    class StringResources : AbstractStringResources
    {
        private static StringResources gInstance = null;
        public static StringResources INST
        {
            get { if (gInstance == null) gInstance = new StringResources(); return gInstance;}
        }

        private StringResources()
        { 
        }

        protected override void Initialize()
        { 
        }
    }
}
