/*
 * The e-mail component's icon and string tables, singletons created on first access. Icons and the
 * notification sound are embedded under the full name of the empty Resources class.
 */
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.Email
{
    /// <summary>
    /// Empty; only its full name is used, as the resource path prefix.
    /// </summary>
    class Resources
    {
    }

    class ImageResources : AbstractImageResources
    {
        static readonly string ICON_PACKAGE = typeof(Resources).FullName + ".images.";

        static ImageResources gInstance;

        public static ImageResources INSTANCE
        {
            get
            {
                if (gInstance == null)
                    gInstance = new ImageResources();
                return gInstance;
            }
        }

        ImageResources()
        {
        }

        /// <summary>
        /// The component's icon, and one icon for each EmailStatus under the status's name.
        /// </summary>
        protected override void Initialize()
        {
            Add("_ICON", ICON_PACKAGE + "_icon.png");
            foreach (string status in System.Enum.GetNames(typeof(EmailStatus)))
                Add(status, ICON_PACKAGE + status.ToLower() + ".png");
        }
    }

    class StringResources : AbstractStringResources
    {
        static StringResources gInstance;

        public static StringResources INSTANCE
        {
            get
            {
                if (gInstance == null)
                    gInstance = new StringResources();
                return gInstance;
            }
        }

        StringResources()
        {
        }

        protected override void Initialize()
        {
        }
    }
}
