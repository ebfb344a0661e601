/*
 * Intermediate base class that ties packet processors to the MoNet handler and exposes that
 * protocol as a compile-time constant.
 */
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Net;
using Brinora.Telvonex.Net.MoNet;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component {
	public abstract class AbstractPacketProcessor : AbstractMoPacketHandler {

		public const Protocal CurProtocal = Protocal.MoNet;

		protected AbstractPacketProcessor() {
		}

	}
}
