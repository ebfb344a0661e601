using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Main {
    class Resources {
    }

    class ImageResources : AbstractImageResources {

        private static readonly string ICON_PACKAGE = typeof(Resources).FullName +".images.";

        private static ImageResources gInstance;

        public static ImageResources INSTANCE {
            get {
                if (gInstance == null) gInstance = new ImageResources();
                return gInstance;
            }
        }

        private ImageResources() {
        }

        protected override void Initialize() {

        }
    }

    class StringResources : AbstractStringResources {
        private static StringResources gInstance;
        public static StringResources INST {
            get {
                if (gInstance == null) gInstance = new StringResources();
                return gInstance;
            }
        }

        private StringResources() {

        }


        protected override void Initialize() {
        }
    }
}
