/*
 * Contact's own images, as Chat and MoChat have theirs; those missing from the package come
 * back empty, and the shared icons (CONTACT, MOCHAT, ...) come from the global table.
 */
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.Contact
{
    internal class Resources
    {
    }

    internal class ImageResources : AbstractImageResources
    {
        private static readonly string ICON_PACKAGE = typeof(Resources).FullName + ".images.";

        private static ImageResources gInstance = null;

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
            Add("_ICON", ICON_PACKAGE + "icon.png");
            Add("LOCAL", ICON_PACKAGE + "local.png");
            Add("SEARCH", ICON_PACKAGE + "search.png");
            Add("HOME", ICON_PACKAGE + "home.png");
            Add("EMAIL", ICON_PACKAGE + "email.png");
            Add("MOBILE", ICON_PACKAGE + "mobile.png");
            Add("OFFICE", ICON_PACKAGE + "office.png");
            Add("BIRTHDAY", ICON_PACKAGE + "birthday.png");
            Add("FEMALE", ICON_PACKAGE + "female.png");
            Add("MALE", ICON_PACKAGE + "male.png");
            Add("GET_PICTURE", ICON_PACKAGE + "get_picture.png");
        }
    }
}
