/*
 * Byte codes for four modes; MM2's 0x0A equals MM1 and MM3 combined.
 */
namespace SOLSALIA.Metering.DRATEVEX.Dvs74
{
    public enum MeasurementMode : byte
    {
        MM1_ImportReverseLocking = 0x08,
        MM2_ImportExport = 0x0A,
        MM3_ExportLocking = 0x02,
        MM4_Export = 0x01
    }
}
