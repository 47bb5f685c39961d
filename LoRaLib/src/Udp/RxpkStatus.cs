using System;

namespace LoRaLib.Udp
{
    /// <summary>
    /// Bits combine; 7 means CRC, MIC and Fcnt are all valid.
    /// </summary>
    [Flags]
    public enum RxpkStatus
    {
        // CRC valid
        CrcValid = 1,

        // MIC checked
        MicValid = 1 << 1,

        // Fcnt checked
        FcntValid = 1 << 2
    }
}
