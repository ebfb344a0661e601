/*
 * The file module's icon and string tables, singletons created on first access. Icons are
 * embedded images under the full name of the empty Resources class followed by ".images.".
 */
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.Files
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

        protected override void Initialize()
        {
            Add("_ICON", ICON_PACKAGE + "_icon.png");
            Add("FOLDER", ICON_PACKAGE + "folder.png");
            Add("PARENT", ICON_PACKAGE + "parent.png");
            Add("UNKNOWN", ICON_PACKAGE + "unknown.png");
            Add("IMG", ICON_PACKAGE + "img.png");
            Add("TXT", ICON_PACKAGE + "txt.png");
            Add("DOC", ICON_PACKAGE + "doc.png");
            Add("XLS", ICON_PACKAGE + "xls.png");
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
