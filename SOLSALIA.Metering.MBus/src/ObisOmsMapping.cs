/*
 * Translates M-Bus variable data blocks into OBIS identifiers, units, scalers and decoded values.
 * A static table pairs VIF patterns with OBIS ids and matching rules, and FindMappingItem scans it
 * in order, returning the first entry whose medium group, storage-number rule and masked VIF all
 * fit. ConvertValue takes that entry and rewrites the id's A, B, E and F fields from the block's
 * medium, device unit, tariff and storage number. It then decodes the payload as a string, byte
 * array, date or integer. Convert runs ConvertValue over every block of a telegram and hands each
 * result to a callback, including blocks that matched nothing.
 */
using System;
using SOLSALIA.Common.Units;
using SOLSALIA.Metering.MBus.Core;
using SOLSALIA.Metering.MBus.Core.Obis;
using SOLSALIA.Metering.MBus.Utils;
using SOLSALIA.Metering.Obis;

namespace SOLSALIA.Metering.MBus
{
    /// <summary>
    /// Exposes only static methods, a static lookup table and a nested result struct.
    /// </summary>
    public class ObisOmsMapping
    {
        /// <summary>
        /// Order matters because FindMappingItem returns the first fit. The same VIF pattern
        /// appears in several entries, for example 0x10 with mask 0x07 for gas, heat, cold and hot
        /// water volumes. Only the medium filter and the storage rule in FindMappingItem tell such
        /// entries apart, so moving an entry can change which OBIS id a block receives.
        /// </summary>
        static VifMappingItem[] staticVifMappingItems = new VifMappingItem[]
            {
                new VifMappingItem(ObisOms.OwnershipNumber, default(Unit), 0xFD11),
                new VifMappingItem(ObisOms.MeteringPointId, default(Unit), 0xFD10),
                new VifMappingItem(ObisOms.SerialNumber, default(Unit), 0x78, 0, 0, true),

                new VifMappingItem(ObisOms.Time,  SpecificValueType.TypeF, StorageNumberMatchingMode.CurrentValue, 0x6d, true),
                new VifMappingItem(ObisOms.Date,  SpecificValueType.TypeG, StorageNumberMatchingMode.CurrentValue, 0x6c, true),
                new VifMappingItem(ObisOms.LocalDateAtSetDate,  SpecificValueType.TypeG, StorageNumberMatchingMode.SetDateValue, 0x6c, true),
                new VifMappingItem(ObisOms.ActualityDuration, default(Unit), 0x74, 0x3, 0),
                new VifMappingItem(ObisOms.LocalDateOfRecentMeterValue, default(Unit), 0x74, 0x3, 0, true),
                new VifMappingItem(ObisOms.LocalDateOfRecentMeterValue, SpecificValueType.TypeF, StorageNumberMatchingMode.RecentValue, 0x6d, true),
                new VifMappingItem(ObisOms.LocalDateOfRecentMeterValue, SpecificValueType.TypeG, StorageNumberMatchingMode.RecentValue, 0x6c, true),

                // this mapping must be placed before the 'GasEnergy...' mappings, since some combinations depend on the UpdateMediumId argument value.
                new VifMappingItem(ObisOms.PowerEnergyFlowAverageCurrentValue, Unit.Watt, 0x28, 0x07, -3, true),
                new VifMappingItem(ObisOms.FlowTemperature, Unit.DegreeCelsius, 0x58, 0x03, -3, true),
                new VifMappingItem(ObisOms.ReturnTemperature, Unit.DegreeCelsius, 0x5C, 0x03, -3, true),
                new VifMappingItem(ObisOms.PowerEnergyFlowAverageCurrentValue, Unit.JoulePerHour, 0x30, 0x7, 0, true),
                new VifMappingItem(ObisOms.FlowRateAverageCurrentValue, Unit.CubicMeterPerHourUncorrected, 0x38, 0x07, -6, true),

                new VifMappingItem(ObisOms.GasVolumeMeasuringConditionsForwardAbsolute,Unit.CubicMeter, 0x903A, 0x07 << 8, -6),
                new VifMappingItem(ObisOms.GasVolumeMeasuringConditionsForwardAbsolute, Unit.CubicMeter, 0x90FD3A, 0x7 << 16, -3),
                new VifMappingItem(ObisOms.GasVolumeTemperatureConvertedForwardAbsolute, Unit.CubicMeter, 0x10, 0x07, -6),
                new VifMappingItem(ObisOms.GasVolumeTemperatureConvertedForwardAbsolute, Unit.CubicMeter, 0x907D, 0x07 << 8, -3),
                new VifMappingItem(ObisOms.GasVolumeBaseConditionsForwardAbsolute, Unit.CubicMeter, 0x903E, 0x07 << 8, -6),
                new VifMappingItem(ObisOms.GasVolumeBaseConditionsForwardAbsolute, Unit.CubicMeter, 0x90FD3E, 0x7 << 16, -3),
                new VifMappingItem(ObisOms.GasFlowRateAtMeasuringConditionsAveragingPeriod1, Unit.CubicMeterPerHourCorrected, 0xb83a, 0x07 << 8, -6),
                new VifMappingItem(ObisOms.GasFlowRateTemperatureConvertedAveragingPeriod1, Unit.CubicMeterPerHourCorrected, 0x38, 0x07, -6),
                new VifMappingItem(ObisOms.GasFlowRateAtBaseConditionsAveragingPeriod1, Unit.CubicMeterPerHourCorrected, 0xb83e, 0x07 << 8, -6),
                new VifMappingItem(ObisOms.GasDefinedTemperatureAbsoluteAtBaseConditions, Unit.DegreeCelsius, 0xd83e, 0x03 << 8, -3),
                new VifMappingItem(ObisOms.GasDefinedPressureAbsoluteAtBaseConditions, Unit.Bar, 0xe83e, 0x3 << 8, -3),
                new VifMappingItem(ObisOms.GasDefinedPressureAbsoluteAtBaseConditions, Unit.Bar, 0xe8f33e, 0x3 << 16, -6),

                new VifMappingItem(ObisOms.GasAveragingDurationForActualFlowRateValue, SpecificValueType.DurationValue1, 0x70, 0x03, 0),

                new VifMappingItem(ObisOms.HeatEnergyTotalCurrentValue, Unit.WattHour, StorageNumberMatchingMode.CurrentValue, 0x00, 0x07, -3),
                new VifMappingItem(ObisOms.HeatEnergyTotalCurrentValue, Unit.WattHour, StorageNumberMatchingMode.CurrentValue, 0xFB << 8, 0x1, 5),
                new VifMappingItem(ObisOms.HeatEnergyTotalCurrentValue, Unit.WattHour, StorageNumberMatchingMode.CurrentValue, 0xFB807D, 0x1 << 8, 8),
                new VifMappingItem(ObisOms.HeatEnergyTotalCurrentValue, Unit.Joule, StorageNumberMatchingMode.CurrentValue, 0x08, 0x07, 0),
                new VifMappingItem(ObisOms.HeatEnergyTotalCurrentValue, Unit.Joule, StorageNumberMatchingMode.CurrentValue, 0xFB08, 0x1, 8),
                new VifMappingItem(ObisOms.HeatEnergyTotalCurrentValue, Unit.Joule, StorageNumberMatchingMode.CurrentValue, 0xFB887D, 0x1 << 8, 11),

                new VifMappingItem(ObisOms.HeatEnergyTotalSetDateValue, Unit.WattHour, StorageNumberMatchingMode.SetDateValue, 0x00, 0x07, -3),
                new VifMappingItem(ObisOms.HeatEnergyTotalSetDateValue, Unit.WattHour, StorageNumberMatchingMode.SetDateValue, 0xFB << 8, 0x1, 5),
                new VifMappingItem(ObisOms.HeatEnergyTotalSetDateValue, Unit.WattHour, StorageNumberMatchingMode.SetDateValue, 0xFB807D, 0x1 << 8, 8),
                new VifMappingItem(ObisOms.HeatEnergyTotalSetDateValue, Unit.Joule, StorageNumberMatchingMode.SetDateValue, 0x08, 0x07, 0),
                new VifMappingItem(ObisOms.HeatEnergyTotalSetDateValue, Unit.Joule, StorageNumberMatchingMode.SetDateValue, 0xFB08, 0x1, 8),
                new VifMappingItem(ObisOms.HeatEnergyTotalSetDateValue, Unit.Joule, StorageNumberMatchingMode.SetDateValue, 0xFB887D, 0x1 << 8, 11),
                new VifMappingItem(ObisOms.HeatAveragingDurationForActualPowerValue, SpecificValueType.DurationValue1, 0x70, 0x03, 0),

                new VifMappingItem(ObisOms.HeatVolumeAccumulatedTotalCurrentValue, Unit.CubicMeterCorrected, StorageNumberMatchingMode.CurrentValue, 0x0010, 0x0007, -6),
                new VifMappingItem(ObisOms.HeatVolumeAccumulatedTotalCurrentValue, Unit.CubicMeterCorrected, StorageNumberMatchingMode.CurrentValue, 0x907D, 0x0007 << 8, -3),

                new VifMappingItem(ObisOms.HeatVolumeAccumulatedTotalSetDate, Unit.CubicMeterCorrected, StorageNumberMatchingMode.SetDateValue, 0x0010, 0x0007, -6),
                new VifMappingItem(ObisOms.HeatVolumeAccumulatedTotalSetDate, Unit.CubicMeterCorrected, StorageNumberMatchingMode.SetDateValue, 0x907D, 0x0007 << 8, -3),

                new VifMappingItem(ObisOms.HcaUnratedIntegralCurrentValue, Unit.UnitlessOrCount, StorageNumberMatchingMode.CurrentValue, 0x6E, 0x00, 0x00),
                new VifMappingItem(ObisOms.HcaUnratedIntegralSetDateValue, Unit.UnitlessOrCount, StorageNumberMatchingMode.SetDateValue, 0x6E, 0x00, 0x00),
                new VifMappingItem(ObisOms.ColdWaterVolumeAccumulatedTotalCurrentValue, Unit.CubicMeter, StorageNumberMatchingMode.CurrentValue, 0x0010, 0x07, -6),
                new VifMappingItem(ObisOms.ColdWaterVolumeAccumulatedTotalCurrentValue, Unit.CubicMeter, StorageNumberMatchingMode.CurrentValue, 0x907D, 0x0007 << 8, -3),
                new VifMappingItem(ObisOms.ColdWaterVolumeAccumulatedTotalSetDateValue, Unit.CubicMeter, StorageNumberMatchingMode.SetDateValue, 0x0010, 0x07, -6),
                new VifMappingItem(ObisOms.ColdWaterVolumeAccumulatedTotalSetDateValue, Unit.CubicMeter, StorageNumberMatchingMode.SetDateValue, 0x907D, 0x0007 << 8, -3),
                new VifMappingItem(ObisOms.ColdWaterFlowRateCurrentValue, Unit.CubicMeterPerHourCorrected, StorageNumberMatchingMode.CurrentValue, 0x38, 0x07, -6),
                new VifMappingItem(ObisOms.HotWaterVolumeAccumulatedTotalCurrentValue, Unit.CubicMeter, StorageNumberMatchingMode.CurrentValue, 0x0010, 0x07, -6),
                new VifMappingItem(ObisOms.HotWaterVolumeAccumulatedTotalCurrentValue, Unit.CubicMeter, StorageNumberMatchingMode.CurrentValue, 0x907D, 0x0007 << 8, -3),
                new VifMappingItem(ObisOms.HotWaterVolumeAccumulatedTotalSetDateValue, Unit.CubicMeter, StorageNumberMatchingMode.SetDateValue, 0x0010, 0x07, -6),
                new VifMappingItem(ObisOms.HotWaterVolumeAccumulatedTotalSetDateValue, Unit.CubicMeter, StorageNumberMatchingMode.SetDateValue, 0x907D, 0x0007 << 8, -3),
                new VifMappingItem(ObisOms.HotWaterFlowRateCurrentValue, Unit.CubicMeterPerHourCorrected, StorageNumberMatchingMode.CurrentValue, 0x38, 0x07, -6),

                new VifMappingItem(ObisOms.ActiveEnergyImportCurrentValue, Unit.WattHour, StorageNumberMatchingMode.CurrentValue, 0x00, 0x07, -3),
                new VifMappingItem(ObisOms.ActiveEnergyImportCurrentValue, Unit.WattHour, StorageNumberMatchingMode.CurrentValue, 0xFB << 8, 0x1, 5),
                new VifMappingItem(ObisOms.ActiveEnergyImportCurrentValue, Unit.WattHour, StorageNumberMatchingMode.CurrentValue, 0xFB807D, 0x1 << 8, 8),
                new VifMappingItem(ObisOms.ActiveEnergyImportRecentValue, Unit.WattHour, StorageNumberMatchingMode.RecentValue, 0x00, 0x07, -3),
                new VifMappingItem(ObisOms.ActiveEnergyImportRecentValue, Unit.WattHour, StorageNumberMatchingMode.RecentValue, 0xFB << 8, 0x1, 5),
                new VifMappingItem(ObisOms.ActiveEnergyImportRecentValue, Unit.WattHour, StorageNumberMatchingMode.RecentValue, 0xFB807D, 0x1 << 8, 8),

            };

        /// <summary>
        /// Returns the first table entry whose medium group, storage rule and VIF pattern all
        /// accept the inputs, or null if none does. A later entry with the same pattern is reached
        /// only when every earlier one is filtered out.
        /// </summary>
        public static VifMappingItem FindMappingItem(uint vif, MBusMedium medium, uint storageNumber)
        {
            // Computed once per call. An unlisted medium gives 0, which then admits only entries
            // whose A value is 0 or which have UpdateMediumId set.
            var obisMediumId = GetObisMediumId(medium);

            foreach (VifMappingItem item in staticVifMappingItems)
            {
                // Entries with UpdateMediumId skip the medium check entirely, since ConvertValue
                // overwrites their A field with the medium id afterwards.
                if (!item.UpdateMediumId)
                {
                    var itemId = item.ObisId.A;
                    // An A value of 0 makes an entry usable for every medium.
                    if (itemId != 0 && itemId != obisMediumId)
                    {
                        continue;
                    }
                }

                // Modes other than the three listed are not checked here, so they match any
                // storage number.
                switch (item.StorageNumberMatchingMode)
                {
                    case StorageNumberMatchingMode.CurrentValue:
                        // Current-value entries accept only storage number 0.
                        if (storageNumber != 0)
                        {
                            continue;
                        }
                        break;
                    case StorageNumberMatchingMode.RecentValue:
                    case StorageNumberMatchingMode.SetDateValue:
                        // Recent and set-date entries need a non-zero storage number, which
                        // ConvertValue later copies into F.
                        if (storageNumber == 0)
                        {
                            continue;
                        }
                        break;
                }

                // Bits set in VifMask are cleared from the raw VIF before comparing, so each mask
                // bit widens the match. For example, vif 0x13 against value 0x10 with mask 0x07
                // gives 0x13 & ~0x07 = 0x10, a match, and vif 0x913A against 0x903A with mask
                // 0x0700 also matches.
                if ((vif & ~item.VifMask) == item.VifValue)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a medium to the value compared against, or written into, the OBIS A field. Several
        /// media share one value: Water, ColdWater and DualWater give 8, and three heat variants
        /// give 6. Every unlisted medium gives 0.
        /// </summary>
        public static byte GetObisMediumId(MBusMedium mbusMedium)
        {
            switch (mbusMedium)
            {
                case MBusMedium.Electricity:
                    return 1;
                case MBusMedium.HeatCostAllocator:
                    return 4;
                case MBusMedium.CoolingLoadMeterVolumeMeasuredAtReturnTemperatureOutlet:
                case MBusMedium.CoolingLoadMeterVolumeMeasuredAtFlowTemperatureInlet:
                    return 5;
                case MBusMedium.Heat:
                case MBusMedium.HeatVolumeMeasuredAtFlowTemperatureInlet:
                case MBusMedium.HeatCoolingLoadMeter:
                    return 6;
                case MBusMedium.Gas:
                    return 7;
                case MBusMedium.Water:
                case MBusMedium.ColdWater:
                case MBusMedium.DualWater:
                    return 8;
                case MBusMedium.HotWater:
                    return 9;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Calls action once per block in telegram order, passing the block, id, value, unit and
        /// scaler. Unmatched blocks are passed too, with ObisId.Invalid, a null value and scaler 0.
        /// </summary>
        public static void Convert(IMBusTelegram telegram, Action<VariableDataBlock, ObisId, Object, Unit, int> action)
        {
            foreach (VariableDataBlock vdb in telegram.VariableDataBlocks)
            {
                ConvertedValue val = ConvertValue(telegram.Medium, vdb);
                action( val.SourceVariableDataBlock, val.Id, val.Value, val.Unit, val.Scaler);
            }
        }

        /// <summary>
        /// Result of ConvertValue. Value is a string, byte array, DateTime, long or null, depending
        /// on the block type and the final id.
        /// </summary>
        public struct ConvertedValue
        {
            public VariableDataBlock SourceVariableDataBlock;
            public ObisId Id;
            public Object Value;
            public Unit Unit;
            public int Scaler;
        }
        /// <summary>
        /// Looks up the table entry for the block, then builds the final id from the entry's id. E
        /// is overridden by a non-zero tariff, and F by a non-zero storage number for recent or
        /// set-date entries. A takes the medium id when UpdateMediumId is set, and B always takes
        /// the device unit.
        /// </summary>
        public static ConvertedValue ConvertValue(MBusMedium medium, VariableDataBlock vdb)
        {
            // Packs at most four VIF bytes with the first byte highest, so bytes FD 11 give
            // 0xFD11, the form the table's values use.
            var vif = vdb.ValueInfoField.GetAsUInt();

            var item = FindMappingItem(vif, medium, vdb.DataInfoField.StorageNumber);
            if (item == null)
            {
                // unkown value
                var val = new ConvertedValue();
                // Unknown blocks are still reported so callers see every block; their Unit is the
                // default value.
                val.Id = ObisId.Invalid;
                val.Scaler = 0;
                val.SourceVariableDataBlock = vdb;
                val.Value = null;
                val.Unit = default(Unit);
                return val;
            }
            var id = new ObisId(item.ObisId);
            // A tariff of 0 keeps the entry's E; the byte cast keeps only the low 8 bits of larger
            // tariffs.
            if (vdb.DataInfoField.Tariff != 0)
            {
                id.E = (byte)vdb.DataInfoField.Tariff;
            }

            switch (item.StorageNumberMatchingMode)
            {
                case StorageNumberMatchingMode.SetDateValue:
                case StorageNumberMatchingMode.RecentValue:
                    // The storage number becomes F, so storage 3 gives F = 3; the byte cast keeps
                    // the low 8 bits.
                    if (vdb.DataInfoField.StorageNumber != 0)
                    {
                        id.F = (byte)vdb.DataInfoField.StorageNumber;
                    }
                    break;
            }

            if (item.UpdateMediumId)
            {
                // Fills A for entries that matched regardless of medium.
                id.A = GetObisMediumId(medium);
            }

            // B is overwritten unconditionally, so the entry's own B never reaches the result.
            id.B = (byte)vdb.DataInfoField.DeviceUnit;

            // Float and unknown block types leave value null.
            object value = null;

            switch (vdb.Type)
            {
                case BaseType.String:
                    // The payload becomes text only for this one id and only when every byte is
                    // ASCII; other strings are returned as raw bytes. The comparison uses the id
                    // after the overrides above, so a changed A, B, E or F prevents the text
                    // conversion.
                    if (id == new ObisId(0x600109FFUL) && vdb.GetDataAsBytes().IsAscii())
                        value = System.Text.Encoding.ASCII.GetString(vdb.GetDataAsBytes());
                    else
                        value = vdb.GetDataAsBytes();
                    break;
                case BaseType.Integer:
                    // Only C, D and E are compared, so A, B and F may hold anything. Because E was
                    // set from the tariff above, a block with a non-zero tariff matches only if
                    // that tariff equals the template's E.
                    if (
                        id.CompareTo(new ObisId(0x10200UL), ObisIdMembers.C | ObisIdMembers.D | ObisIdMembers.E) ||
                        id.CompareTo(new ObisId(0x10A00UL), ObisIdMembers.C | ObisIdMembers.D | ObisIdMembers.E) ||
                        id.CompareTo(new ObisId(0x90100UL), ObisIdMembers.C | ObisIdMembers.D | ObisIdMembers.E) ||
                        id.CompareTo(new ObisId(0x90200UL), ObisIdMembers.C | ObisIdMembers.D | ObisIdMembers.E)
                        )
                    {

                        // GetDataAsDateTime decodes only the 16- and 32-bit integer layouts. It
                        // returns null for any other length and for invalid fields.
                        value = vdb.GetDataAsDateTime();

                        if (value != null)
                        {
                            // A decoded date ends the case; a null result falls through to reading
                            // the plain integer.
                            break;
                        }
                    }
                    value = vdb.GetDataAsLong();
                    break;
            }

           
            var v= new ConvertedValue();


            v.Id = id;
            // The scaler comes from the entry together with the raw VIF, because one entry covers
            // several VIF values through its mask.
            v.Scaler = item.GetScaler(vif);
            v.SourceVariableDataBlock = vdb;
            v.Value = value;
            // The unit comes from the entry alone, not from the block.
            v.Unit = item.Unit;
            return v;
        }
    }
}
