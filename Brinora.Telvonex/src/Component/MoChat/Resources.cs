/*
 * Declares the MoChat component's image and string resource singletons. ImageResources registers
 * three image keys under a resource prefix built from the empty Resources class's full type name.
 * StringResources offers a default instance and a separate one built with the "location" type, and
 * its Initialize adds no entries of its own.
 */
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.MoChat
{
    /// <summary>
    /// An empty class whose role here is to supply its full name as the prefix for image resource
    /// paths.
    /// </summary>
    internal class Resources
    {
        public Resources()
        {
        }
    }

    internal class ImageResources : AbstractImageResources
    {
        private static readonly string ICON_PACKAGE;

        private static ImageResources gInstance = null;

        static ImageResources()
        {
            // This gives Brinora.Telvonex.Component.MoChat.Resources.images., so "male.png"
            // becomes Brinora.Telvonex.Component.MoChat.Resources.images.male.png.
            ICON_PACKAGE = typeof(Resources).FullName + ".images.";
        }

        public static ImageResources INST
        {
            get
            {
                if (gInstance == null)
                    gInstance = new ImageResources();
                return gInstance;
            }
        }

        private ImageResources()
        {
        }

        protected override void Initialize()
        {
            Add("MALE", ICON_PACKAGE + "male.png");
            Add("FEMALE", ICON_PACKAGE + "female.png");
            Add("SET_MY_PICTURE", ICON_PACKAGE + "set_my_picture.png");
        }
    }

    internal class StringResources : AbstractStringResources
    {

        private static StringResources gLocationInstance  = null;
        private static StringResources gInstance = null;

        public static StringResources INST
        {
            get
            {
                if (gInstance == null)
                    gInstance = new StringResources();
                return gInstance;
            }
        }

        /// <summary>
        /// This is kept apart from INST: each property creates and caches its own instance on first
        /// access, and this one passes "location" to the base constructor.
        /// </summary>
        public static StringResources LOCATION_INST
        {
            get
            {
                if (gLocationInstance == null)
                    gLocationInstance = new StringResources(@"location");
                return gLocationInstance;
            }
        }

        private StringResources()
        {
        }

        private StringResources(string sType)
            : base(sType)
        {

        }

        protected override void Initialize()
        {
        }
    }
}
