using System;

namespace SOLSALIA.Metering.Obis
{
    /// <summary>
    /// Holds only static readonly ObisId fields and no instance state, so it serves as a named
    /// table of IDs. Because the fields are static readonly and not const, they cannot be used as
    /// case labels in a switch; compare against them with equality instead. Void is built from a
    /// UInt64 with every bit set, which keeps it distinct from an ID built from 0UL, such as
    /// ObisDeviceClasses.Unknown. ActiveEnergyImportTariffOne and ActiveEnergyExportTariffOne are
    /// built from the same six values as ObisEdl.EnergyAplusTariffOne and
    /// ObisEdl.EnergyAminusTariffOne. The error IDs share their first five values and differ only
    /// in the last. That value runs from 0 to 22, with 14 and 21 not defined here, so a lookup
    /// keyed on it must allow for the gaps.
    /// </summary>
    public struct Obis
    {
        #region Auxiliary Constants

        /// <summary>
        /// Void instead of empty
        /// </summary>
        public static readonly ObisId Void = new ObisId(unchecked((UInt64)(-1)));

        #endregion Auxiliary Constants

        #region Device Identification

        /// <summary>
        /// Get OBIS ID of the Serial Number
        /// </summary>
        public static readonly ObisId DeviceIdent0 = new ObisId(1, 0, 0, 0, 0, 255);


        /// <summary>
        /// Get OBIS ID of the Device Version
        /// </summary>
        public static readonly ObisId DeviceIdent1 = new ObisId(1, 0, 0, 0, 1, 255);


        /// <summary>
        /// Get OBIS ID of the Device Model
        /// </summary>
        public static readonly ObisId DeviceIdent2 = new ObisId(1, 0, 0, 0, 2, 255);

        #endregion Device Identification

        #region Meter Readings

        /// <summary>
        /// Get OBIS ID of the imported energy of the first tariff
        /// </summary>
        public static readonly ObisId ActiveEnergyImportTariffOne = new ObisId(1, 0, 1, 8, 1, 255);


        /// <summary>
        /// Get OBIS ID of the exported energy of the first tariff
        /// </summary>
        public static readonly ObisId ActiveEnergyExportTariffOne = new ObisId(1, 0, 2, 8, 1, 255);

        #endregion Meter Readings

        #region Error Status Word

        /// <summary>
        /// The OBIS code to read the DRATEVEX Response Error Thing
        /// </summary>
        public static readonly ObisId GeneralError = new ObisId(129, 129, 199, 199, 254, 0);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId UnknownSmlIdentifier = new ObisId(129, 129, 199, 199, 254, 1);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId InvalidAuth = new ObisId(129, 129, 199, 199, 254, 2);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId InvalidServerId = new ObisId(129, 129, 199, 199, 254, 3);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId ReqFileIdMissing = new ObisId(129, 129, 199, 199, 254, 4);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId OneOrMoreAttributesNotWritable = new ObisId(129, 129, 199, 199, 254, 5);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId OneOrMoreAttributesNotReadable = new ObisId(129, 129, 199, 199, 254, 6);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId MeterCommuniactionDisturbed = new ObisId(129, 129, 199, 199, 254, 7);
        
        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId RawDataInvalid = new ObisId(129, 129, 199, 199, 254, 8);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId ValueOutOfRange = new ObisId(129, 129, 199, 199, 254, 9);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId NotExecuted = new ObisId(129, 129, 199, 199, 254, 10);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId ChecksumInvalid = new ObisId(129, 129, 199, 199, 254, 11);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId BroadcastNotSupported = new ObisId(129, 129, 199, 199, 254, 12);



        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId UnknownProfileObject = new ObisId(129, 129, 199, 199, 254, 13);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId UnknownType = new ObisId(129, 129, 199, 199, 254, 15);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId NotSupported = new ObisId(129, 129, 199, 199, 254, 16);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId ProfileNull = new ObisId(129, 129, 199, 199, 254, 17);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId EndBeforeBegin = new ObisId(129, 129, 199, 199, 254, 18);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId NoValuesWithinRange = new ObisId(129, 129, 199, 199, 254, 19);

        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId CloseMissing = new ObisId(129, 129, 199, 199, 254, 20);


        /// <summary>
        /// 1:1 DRATEVEX Response Thing
        /// </summary>
        public static readonly ObisId ProfileTemporarilyNotAvailable = new ObisId(129, 129, 199, 199, 254, 22);

        #endregion Error Status Word
    }
}
