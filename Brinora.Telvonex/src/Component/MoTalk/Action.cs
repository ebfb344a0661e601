/*
 * Byte codes for call actions: MAKE_CALL 0x01, ESTIMATE_CALL_TIME 0x02, and ON_CALL_ENDED set
 * apart at 0x0A.
 */
using System;

using Brinora.Telvonex.Net;
using Brinora.Telvonex.Net.MoNet;
using Brinora.Telvonex.Util;

namespace Brinora.Telvonex.Component.MoTalk
{

    public enum Action : byte
    {
        MAKE_CALL = 0x01,
        ESTIMATE_CALL_TIME = 0x02,
        ON_CALL_ENDED = 0x0A
    }

}
