/*
 * Flag bits of a device status word, combinable with bitwise OR: one low bit at 4, then one bit
 * each from 0x100 up to 0x100000.
 */
using System;

namespace SOLSALIA.Metering.DRATEVEX.Dvs74
{
    [Flags]
    public enum StatusWord : uint
    {
        BaseMeter = 4,
        Anlauf = 0x100,
        MagneticManipulation = 0x200,
        MechanicManipulation = 0x400,
        EnergyDirectionTotal = 0x800,
        EnergyDirectionL1 = 0x1000,
        EnergyDirectionL2 = 0x2000,
        EnergyDirectionL3 = 0x4000,
        RotatingField = 0x8000,
        ReturnStop = 0x10000,
        CalibrationRelatedError = 0x20000,
        /// <summary>
        /// The per-phase voltage flags take three adjacent bits.
        /// </summary>
        VoltageL1 = 0x40000,
        VoltageL2 = 0x80000,
        VoltageL3 = 0x100000
    }
}
