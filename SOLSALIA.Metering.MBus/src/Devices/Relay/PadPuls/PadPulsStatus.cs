using System;

namespace SOLSALIA.Metering.MBus.Devices.Relay.PadPuls
{
    /// <summary>
    ///     Status values of an PadPuls MBus-Relay
    /// </summary>
    [Flags]
    public enum PadPulsStatus : byte
    {
        /// <summary>
        ///     Write protected
        /// </summary>
        WriteProtected = 0x80,

        /// <summary>
        ///     EEPROM error
        /// </summary>
        EepromError = 0x08,
    }
}
