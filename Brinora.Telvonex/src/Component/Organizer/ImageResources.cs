/*
 * Registers the organizer's icon and string resource tables as singletons created on first access.
 * Each icon key maps to an embedded image path. The path is built from the full name of the empty
 * Resources class, then ".images.", then the file name. Initialize fills the icon table with these
 * key-to-path entries. The string table registers nothing.
 */
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.Organizer {

    /// <summary>
    /// Empty; only its full name is used, as the resource path prefix.
    /// </summary>
    class Resources {
    }

    class ImageResources : AbstractImageResources {
        static readonly string ICON_PACKAGE;

        static ImageResources() {
            // For example, "contact.png" becomes
            // "Brinora.Telvonex.Component.Organizer.Resources.images.contact.png".
            ICON_PACKAGE = typeof(Resources).FullName + ".images.";
        }

        static ImageResources gInstance;

        /// <summary>
        /// Created on the first access and then reused.
        /// </summary>
        public static ImageResources INSTANCE {
            get {
                if (gInstance == null)
                    gInstance = new ImageResources();
                return gInstance;
            }
        }

        /// <summary>
        /// Private, so INSTANCE is the only way to get an instance.
        /// </summary>
        ImageResources() {
        }

        /// <summary>
        /// Each key is the lookup name, and each value is the image path under the prefix.
        /// </summary>
        protected override void Initialize() {
            Add("_ICON", ICON_PACKAGE + "_icon.png");

            Add("CONTACT", ICON_PACKAGE + "contact.png");
            Add("CALENDAR", ICON_PACKAGE + "calendar.png");
            Add("TASK", ICON_PACKAGE + "task.png");

            Add("INBOX", ICON_PACKAGE + "inbox.png");
            Add("SENT_ITEMS", ICON_PACKAGE + "sent_items.png");
            Add("SEARCH", ICON_PACKAGE + "search.png");
            Add("ATT", ICON_PACKAGE + "att.png");

            Add("HIGH_IMPORTANCE", ICON_PACKAGE + "high_importance.png");
            Add("UNREAD_HIGH_IMPORTANCE", ICON_PACKAGE + "unread_high_importance.png");
            Add("NORMAL_IMPORTANCE", ICON_PACKAGE + "normal_importance.png");
            Add("UNREAD_NORMAL_IMPORTANCE", ICON_PACKAGE + "unread_normal_importance.png");
            Add("LOW_IMPORTANCE", ICON_PACKAGE + "low_importance.png");
            Add("UNREAD_LOW_IMPORTANCE", ICON_PACKAGE + "unread_low_importance.png");

            Add("FOLDER", ICON_PACKAGE + "folder.png");
            // The key name differs from its file name, parent.png.
            Add("PARENT_DIR_IND", ICON_PACKAGE + "parent.png");
        }
    }

    class StringResources : AbstractStringResources {
        static StringResources gInstance;

        public static StringResources INST {
            get {
                if (gInstance == null)
                    gInstance = new StringResources();
                return gInstance;
            }
        }

        StringResources() {
        }

        /// <summary>
        /// No strings are registered.
        /// </summary>
        protected override void Initialize() {
        }
    }
}
