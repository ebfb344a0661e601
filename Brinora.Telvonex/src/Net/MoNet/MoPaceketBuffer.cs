/*
 * Tells the PacketBuffer base that the packets it builds are of type MoPacket.
 */
using System;

namespace Brinora.Telvonex.Net.MoNet
{
    public class MoPaceketBuffer : PacketBuffer
    {
        protected override Type PacketType
        {
            get { return typeof(MoPacket); }
        }
    }
}
