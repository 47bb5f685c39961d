/*
 * Holds fixed ObisId values naming device classes, as static readonly fields on a struct with no
 * instance state, so callers compare against these fields rather than build new instances.
 */
namespace SOLSALIA.Metering.Obis
{
    public struct ObisDeviceClasses
    {
        /// <summary>
        /// Built from the single raw value 0 rather than six parts, so it differs from Obis.Void,
        /// which sets every bit.
        /// </summary>
        public static readonly ObisId Unknown = new ObisId(0UL);
        /// <summary>
        /// Each class below shares the parts 129, 129, 199, 130 and the last part 255, so only the
        /// fifth part tells them apart and a new entry needs an unused fifth part.
        /// </summary>
        public static readonly ObisId Sym2BaseMeter1 = new ObisId(129, 129, 199, 130, 65, 255);
        public static readonly ObisId Sym2BaseMeter2 = new ObisId(129, 129, 199, 130, 66, 255);
        public static readonly ObisId Sym2BaseMeter3 = new ObisId(129, 129, 199, 130, 67, 255);
        public static readonly ObisId Sym2BaseMeter4 = new ObisId(129, 129, 199, 130, 68, 255);

        public static readonly ObisId Sym2ModuleIw = new ObisId(129, 129, 199, 130, 69, 255);
        public static readonly ObisId Sym2ModuleKmPstn = new ObisId(129, 129, 199, 130, 70, 255);
        public static readonly ObisId Sym2ModuleKmGsmGprs = new ObisId(129, 129, 199, 130, 71, 255);
        public static readonly ObisId Sym2ModuleKmLanDsl = new ObisId(129, 129, 199, 130, 72, 255);
        public static readonly ObisId Sym2ModuleKmNkHs = new ObisId(129, 129, 199, 130, 73, 255);
        public static readonly ObisId Sym2ModuleExternalLoadProfileCollector = new ObisId(129, 129, 199, 130, 74, 255);
        public static readonly ObisId Sym2ModuleGateway = new ObisId(129, 129, 199, 130, 75, 255);

        public static readonly ObisId MucPlc = new ObisId(129, 129, 199, 130, 76, 255);
        public static readonly ObisId MucGsmGprs = new ObisId(129, 129, 199, 130, 77, 255);
        /// <summary>
        /// Fifth part 83 sits with its group, not in numeric order; 78, 79, 81 and 84 are not taken
        /// here.
        /// </summary>
        public static readonly ObisId MucLanDsl = new ObisId(129, 129, 199, 130, 83, 255);

        public static readonly ObisId MeterEdlEhz = new ObisId(129, 129, 199, 130, 80, 255);
        public static readonly ObisId MeterEdl3Hz = new ObisId(129, 129, 199, 130, 82, 255);
        public static readonly ObisId MeterMBusWired = new ObisId(129, 129, 199, 130, 85, 255);
        public static readonly ObisId MeterMBusWireless = new ObisId(129, 129, 199, 130, 86, 255);
    }
}
