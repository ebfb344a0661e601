/*
 * Identifies a MoNet route by its message type alone, so two instances with the same type count as
 * the same route.
 */
namespace Brinora.Telvonex.Net.MoNet
{
    public class MoRouteInfo : RouteInfo
    {
        public MessageType MsgType
        {
            get { return fMsgType; }
        }
        private MessageType fMsgType;

        public MoRouteInfo(MessageType msgType)
        {
            fMsgType = msgType;
        }

        public override Protocal Protocal
        {
            get { return Protocal.MoNet; }
        }

        protected override bool IsSameRouteInfo(RouteInfo info)
        {
            // The protocol is checked before the cast, and a route of another protocol never
            // matches.
            if (info.Protocal == this.Protocal)
            {
                return ((MoRouteInfo)info).fMsgType == fMsgType;
            }
            return false;
        }

        protected override int GetRouteHashcode()
        {
            // The hash comes only from the message type, matching the equality rule, so equal
            // routes hash alike.
            return fMsgType.GetHashCode();
        }
    }
}
