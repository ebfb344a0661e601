/*
 * Result codes for call-back requests and the error values of a call time estimate.
 */
using Brinora.Telvonex;
using Brinora.Telvonex.Smartui;
using Brinora.Telvonex.Component.MoChat;
using Brinora.Telvonex.Core;

namespace Brinora.Telvonex.Component.MoTalk
{
    public enum CallbackResult : byte
    {
        SUCCESS = 0,
        NOT_ENOUGH_MONEY = 1,
        SYSTEM_BUSY = 2,
        CALL_REQUEST_FAILED = 3,
        CAN_NOT_USE_THE_ACCOUNT = 4,

        UNKNOWN_ERROR = 10
    }

    /// <summary>
    /// Only negative values are named, so any other int falls outside the enum.
    /// </summary>
    public enum EstimateCallTimeResult: int
    {
        SYSTEM_ERROR = -1,
        SYSTEM_BUSY = -2
    }
}
