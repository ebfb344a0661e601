/*
 * Declares the RSS component's resource holders: an empty Resources class whose full type name is
 * the root of the image paths, a lazily created ImageResources singleton that registers six PNG
 * icons under fixed keys, and a StringResources singleton that registers no strings of its own.
 */
using System;
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.Rss2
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
        /// Each image name is the full name of Resources plus .images. plus the file name, so
        /// renaming or moving that class changes every path registered below.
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
            // The first argument is the key used for lookups and the second is the resource name
            // built from ICON_PACKAGE.
            Add("_ICON", ICON_PACKAGE + "_icon.png");
            Add("ITEM_UNREAD", ICON_PACKAGE + "item_unread.png");
            Add("FEED_COLOR", ICON_PACKAGE + "feed_color.png");
            Add("FEED_GRAY", ICON_PACKAGE + "feed_gray.png");
            Add("FEED", ICON_PACKAGE + "feed.png");            
            Add("GLOBE", ICON_PACKAGE + "globe.png");
        }
    }
 
    /**
     * String Resource
     */ 
    
    class StringResources : AbstractStringResources
    {
        // Keys of the channel list's commands and title.
        internal static class IDs
        {
            internal const string UPDATE_ALL = "UPDATE_ALL";
            internal const string RSS_SETTINGS = "RSS_SETTINGS";
            internal const string MY_CHANNELS = "MY_CHANNELS";
        }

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
