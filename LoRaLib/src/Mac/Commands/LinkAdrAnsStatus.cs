/*
 * Bit flags for LinkAdrRes's status byte; 0 means none are set.
 */
using System;

namespace LoRaLib.Mac.Commands
{
    [Flags]
    public enum LinkAdrAnsStatus : byte
    {
        NothingOk = 0,
        ChannelMaskAck = 1,
        DatarateAck = 2,
        PowerAck = 4
    }
}
