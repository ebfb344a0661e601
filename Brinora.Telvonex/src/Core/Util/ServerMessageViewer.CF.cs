using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Core.Util {
    ///
    /// Viewing the server message
    ///
    public class ServerMessageViewer : SmartDocView {

        public ServerMessageViewer() {            
        }

        protected internal override void OnHidden() {
            base.OnHidden();
            Release(false);
        }
    }
}
