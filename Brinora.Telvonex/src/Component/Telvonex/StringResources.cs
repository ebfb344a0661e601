/*
 * Gives the program one lazily created string resource table built on AbstractStringResources; the
 * private constructor leaves INST as the only way to get it, and Initialize adds nothing.
 */
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.Telvonex
{
    class StringResources : AbstractStringResources 
    {
        private static StringResources gInstance;

        public static StringResources INST
        {
            get
            {
                if (gInstance == null) gInstance = new StringResources(); 
                return gInstance;
            }
        }

        private StringResources()
            : base()
        {
        }

        protected override void Initialize()
        {
        }
    }
}
