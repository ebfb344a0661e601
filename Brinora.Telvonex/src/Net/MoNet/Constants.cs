using Brinora.Telvonex.Logging;

namespace Brinora.Telvonex.Net.MoNet
{
    public class Constants
    {
        public static readonly byte[] PING_BYTES = Util.TextConverter.ToASCII(ACTION_PING);

        public const string ACTION_PING = "P";
    }
}
