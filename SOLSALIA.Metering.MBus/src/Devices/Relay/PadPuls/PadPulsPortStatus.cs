using System;

namespace SOLSALIA.Metering.MBus.Devices.Relay.PadPuls
{
    /// <summary>
    ///     Status values of an MBus-Relay
    /// </summary>
    [Flags]
    public enum PadPulsPortStatus : byte
    {
        /// <summary>
        ///     Port 1 has data loss caused by hardware overflow
        /// </summary>
        Port1 = 0x01,

        /// <summary>
        ///     Port 2 has data loss caused by hardware overflow
        /// </summary>
        Port2 = 0x02,

        /// <summary>
        ///     Port 3 has data loss caused by hardware overflow
        /// </summary>
        Port3 = 0x04,

        /// <summary>
        ///     Port 4 has data loss caused by hardware overflow
        /// </summary>
        Port4 = 0x08,
    }
}
