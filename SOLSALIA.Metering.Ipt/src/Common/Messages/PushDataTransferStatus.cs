/*
 * Bit flags for a block's status byte: PushChannel sets Syn first and Fin last.
 */
using System;

namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    [Flags]
    public enum PushDataTransferStatus : byte
    {
        Fin = 0x80,
        Syn = 0x40,
        Ack = 0x20
    }
}
