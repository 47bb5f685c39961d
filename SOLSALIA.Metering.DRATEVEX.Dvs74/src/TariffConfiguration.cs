/*
 * Byte flags for tariff setup; None is zero, others combine by OR.
 */
using System;

namespace SOLSALIA.Metering.DRATEVEX.Dvs74
{
    [Flags]
    public enum TariffConfiguration : byte
    {
        None = 0,
        OnActivationUseT1 = 2,
        Export = 8,
        Import = 0x10
    }
}
