/*
 * Names each bit of a 16-bit channel mask as one flag per channel, so masks combine with bitwise
 * OR; for example, 0x0101 is Channel1 plus Channel9.
 */
using System;

namespace LoRaLib.Mac
{
    [Flags]
    public enum ChMask : ushort
    {
        Channel1 = 0x0001,
        Channel2 = 0x0002,
        Channel3 = 0x0004,
        Channel4 = 0x0008,
        Channel5 = 0x0010,
        Channel6 = 0x0020,
        Channel7 = 0x0040,
        Channel8 = 0x0080,
        Channel9 = 0x0100,
        Channel10 = 0x0200,
        Channel11 = 0x0400,
        Channel12 = 0x0800,
        Channel13 = 0x1000,
        Channel14 = 0x2000,
        Channel15 = 0x4000,
        Channel16 = 0x8000
    }   
}
