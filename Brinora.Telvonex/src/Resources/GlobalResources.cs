using System.Resources;

namespace Brinora.Telvonex.Resources {
    public class GlobalResources {

        public GlobalResources() {
        }
    }
}
