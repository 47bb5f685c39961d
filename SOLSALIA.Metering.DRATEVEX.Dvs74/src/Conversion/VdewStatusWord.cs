/*
 * Single-bit flags of a status word, combinable with bitwise OR and tested together.
 */
using System;

namespace SOLSALIA.Metering.DRATEVEX.Dvs74.Conversion
{
    [Flags]
    public enum VdewStatusWord : uint
    {
        /// <summary>
        /// Only the low eight bits are named.
        /// </summary>
        FatalError = 1,
        ClockPowerRreserveDepleted = 0x02,
        MeasurementValueDisturbed = 0x04,
        SeasonChange = 0x08,
        Cumulation = 0x10,
        DateTimeSet = 0x20,
        VoltageRecovery = 0x40,
        VoltageFailure = 0x80u,
    }
}
