/*
 * Holds constants for the contact component. The only public one, PACKETS_ROUTE_INFO, is a
 * one-element array that routes messages of the contact message type. The private constructor
 * keeps the class from being instantiated.
 */
using Brinora.Telvonex.Data;
using Brinora.Telvonex.Util;
using Brinora.Telvonex.Logging;
using Brinora.Telvonex.Resources;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Core.Config;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Component;

namespace Brinora.Telvonex.Component.Contact
{
    public sealed class Constants
    {
        private Constants(){}

        private const Net.MoNet.MessageType MSG_TYPE = Net.MoNet.MessageType.CONTACT;
        private const string DATA_ID = ".cntc";
        private const string SERVICE_ID = "SERVER";

        public static readonly Net.RouteInfo[] PACKETS_ROUTE_INFO = {new Net.MoNet.MoRouteInfo(Brinora.Telvonex.Net.MoNet.MessageType.CONTACT)};
    }
}
