/*
 * Collects OBIS identifiers as static readonly ObisId values, grouped under electricity, gas,
 * heat, cold and hot water, HCA and active energy. Each value is assigned from a hexadecimal
 * integer literal, so ObisId must offer an implicit conversion that accepts these literals. The
 * struct holds no instance state. Other code reads these shared fields whenever it needs one of
 * these codes.
 */
using SOLSALIA.Metering.Obis;

namespace SOLSALIA.Metering.MBus.Core.Obis
{
    /// <summary>
    ///     Static class for OBIS codes defined by OMS
    /// </summary>
    public struct ObisOms
    {
        // 9.2.2 Electricity
        public static readonly ObisId OwnershipNumber = 0x600109FF;
        public static readonly ObisId MeteringPointId = 0x60010AFF;
        public static readonly ObisId SerialNumber = 0x600100FF;

        /// <summary>
        /// These literals are wider than the four-byte electricity literals above, and the ones
        /// below are narrower. How ObisId fills in the missing bytes is decided by its conversion,
        /// not here.
        /// </summary>
        public static readonly ObisId Time = 0x01000901FF;
        public static readonly ObisId Date = 0x01000902FF;
        public static readonly ObisId LocalDateAtSetDate = 0x10AFF;
        public static readonly ObisId LocalDateOfRecentMeterValue = 0x102FF;

        public static readonly ObisId PowerEnergyFlowAverageCurrentValue = 0x080000FF;
        public static readonly ObisId FlowTemperature = 0x0A0000FF;
        public static readonly ObisId ReturnTemperature = 0x0B0000FF;
        /// <summary>
        /// This literal is above int.MaxValue, so C# types it as uint. 0x600109FF above fits in an
        /// int, so the conversion has to accept both types.
        /// </summary>
        public static readonly ObisId ActualityDuration = 0x838301FF;

        // 9.2.3 Gas

        public static readonly ObisId FlowRateAverageCurrentValue = 0x090000FF;
        /// <summary>
        /// Six-byte literals like this exceed 32 bits and are typed long, so the ObisId conversion
        /// must accept a long.
        /// </summary>
        public static readonly ObisId GasVolumeMeasuringConditionsForwardAbsolute = 0x0700030000FF;
        public static readonly ObisId GasVolumeTemperatureConvertedForwardAbsolute = 0x0700030100FF;
        public static readonly ObisId GasVolumeBaseConditionsForwardAbsolute = 0x0700030200FF;
        public static readonly ObisId GasFlowRateAtMeasuringConditionsAveragingPeriod1 = 0x07002B0F00FF;
        public static readonly ObisId GasFlowRateTemperatureConvertedAveragingPeriod1 = 0x07002B1000FF;
        public static readonly ObisId GasFlowRateAtBaseConditionsAveragingPeriod1 = 0x07002B1100FF;

        public static readonly ObisId GasDefinedTemperatureAbsoluteAtBaseConditions = 0x0700290200FF;
        public static readonly ObisId GasDefinedPressureAbsoluteAtBaseConditions = 0x07002A0200FF;

        public static readonly ObisId GasAveragingDurationForActualFlowRateValue = 0x070000081CFF;

        // 9.2.4 Heat, cold and DHW Metering
        public static readonly ObisId HeatEnergyTotalCurrentValue = 0x0600010000FF;
        public static readonly ObisId HeatEnergyTotalSetDateValue = 0x0600010200FF;

        /// <summary>
        /// The averaging-duration codes sit next to the values they qualify, as the gas duration
        /// does above.
        /// </summary>
        public static readonly ObisId HeatAveragingDurationForActualPowerValue = 0x0600000805FF;

        public static readonly ObisId HeatVolumeAccumulatedTotalCurrentValue = 0x0600020000FF;
        public static readonly ObisId HeatVolumeAccumulatedTotalSetDate = 0x0600020200FF;

        /// <summary>
        /// The HCA and water entries follow the same pairing of a current value and a set-date
        /// value as the heat entries.
        /// </summary>
        public static readonly ObisId HcaUnratedIntegralCurrentValue = 0x0400010000FF;
        public static readonly ObisId HcaUnratedIntegralSetDateValue = 0x0400010200FF;

        public static readonly ObisId ColdWaterVolumeAccumulatedTotalCurrentValue = 0x0800010000FF;
        public static readonly ObisId ColdWaterVolumeAccumulatedTotalSetDateValue = 0x0800010200FF;
        public static readonly ObisId ColdWaterFlowRateCurrentValue = 0x0800020000FF;

        public static readonly ObisId HotWaterVolumeAccumulatedTotalCurrentValue = 0x0900010000FF;
        public static readonly ObisId HotWaterVolumeAccumulatedTotalSetDateValue = 0x0900010200FF;
        public static readonly ObisId HotWaterFlowRateCurrentValue = 0x0900020000FF;

        // Active energy
        public static readonly ObisId ActiveEnergyImportCurrentValue = 0x0100010800FF;
        public static readonly ObisId ActiveEnergyImportRecentValue = 0x0100010800FF;
    }
}
