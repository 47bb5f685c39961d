using System.Linq;

namespace SOLSALIA.Metering.Obis
{
    /// <summary>
    /// Several fields here are built from identical values, so a lookup from the six values to a
    /// field name cannot tell them apart. ActivePowerAplusAminusBalanced equals
    /// PowerCurrentAbsolute. ActivePowerL1, L2 and L3 equal PowerPlusL1, L2 and L3. The EnergyAplus
    /// and EnergyAminus fields equal TotalActiveEnergyAP, ActiveEnergyAPT1 and APT2, and their AM
    /// counterparts. EventCode, EventFatalError, EventManipulation, EventPhaseChange,
    /// EventTimeAsync and EventTimeChange all share one value. EventLog equals SignedLogbook, and
    /// ManufacturerPushData equals DratevexManufacturerSpecificPushData. The HistoricEnergy IDs
    /// match EnergyAplusTotal except in the last value, which is 96 for 1 day, 97 for 7 days, 98
    /// for 30 days and 99 for 365 days, against 255 for the plain total. Among the IDs starting
    /// 129, 129, 199, 140, the fifth value runs from 1 to 17, with 5, 15 and 16 not defined here.
    /// </summary>
    public struct ObisEdl
    {
        /// <summary>
        /// A combination of P+ and P-. Positive for P+ and negative for P- 
        /// </summary>
        public static readonly ObisId ActivePowerAplusAminusBalanced = new ObisId(1, 0, 15, 7, 0, 255);

        /// <summary>
        /// Active power L1
        /// </summary>
        public static readonly ObisId ActivePowerL1 = new ObisId(1, 0, 21, 7, 0, 255);

        /// <summary>
        /// Active power L2
        /// </summary>
        public static readonly ObisId ActivePowerL2 = new ObisId(1, 0, 41, 7, 0, 255);

        /// <summary>
        /// Active power L3
        /// </summary>
        public static readonly ObisId ActivePowerL3 = new ObisId(1, 0, 61, 7, 0, 255);

        /// <summary>
        /// Active power which is shown on the lcd
        /// </summary>
        public static readonly ObisId ActivePowerOnLcd = new ObisId(129, 129, 199, 140, 17, 255);

        /// <summary>
        /// The tariff on wich A- matches.
        /// </summary>
        public static readonly ObisId ActiveTariffAminus = new ObisId(0, 0, 96, 14, 1, 255);

        /// <summary>
        /// The tariff on wich A+ matches.
        /// </summary>
        public static readonly ObisId ActiveTariffAplus = new ObisId(0, 0, 96, 14, 0, 255);

        /// <summary>
        /// Current Time
        /// </summary>
        public static readonly ObisId CurrentMeterTime = new ObisId(1, 0, 0, 9, 11, 0);

        /// <summary>
        /// Deletes the historic values
        /// </summary>
        public static readonly ObisId DeleteHistoricValues = new ObisId(129, 129, 199, 140, 3, 255);

        /// <summary>
        /// Whether deleting the historic values is allowed
        /// </summary>
        public static readonly ObisId DeleteHistoricValuesAllowed = new ObisId(129, 129, 199, 140, 9, 255);

        /// <summary>
        /// Device class
        /// </summary>
        public static readonly ObisId DeviceClass = new ObisId(129, 129, 199, 130, 2, 255);

        /// <summary>
        /// Name plate
        /// </summary>
        public static readonly ObisId DeviceId = new ObisId(1, 0, 0, 0, 9, 255);

        /// <summary>
        /// Device identification parameters
        /// </summary>
        public static readonly ObisId DeviceIdentificationParams = new ObisId(129, 129, 199, 130, 1, 255);

        /// <summary>
        /// Manufacturer
        /// </summary>
        public static readonly ObisId DeviceManufacturer = new ObisId(129, 129, 199, 130, 3, 255);

        /// <summary>
        /// Firmware Release number.
        /// </summary>
        public static readonly ObisId ManufacturerFirmwareVersion = new ObisId(1, 0, 0, 0, 34, 255);

        /// <summary>
        /// ClearBilling and CreateEccKeySystem share 1, 128, 140, 254 and differ only in the fifth
        /// value, 5 against 4.
        /// </summary>
        public static readonly ObisId DratevexClearBilling = new ObisId(1, 128, 140, 254, 5, 255);

        /// <summary>
        /// Unlike ClearBilling and ClearEvent, this ID has 0 rather than 128 as its second value,
        /// so it does not fall into either of their groups.
        /// </summary>
        public static readonly ObisId DratevexClearErrorWord = new ObisId(1, 0, 97, 97, 0, 255);

        /// <summary>
        /// ClearEvent, InitSecondIndex and NumberOfTariffs share 1, 128, 160, 130 and use 6, 8 and
        /// 9 as the fifth value; 7 is not defined in that group.
        /// </summary>
        public static readonly ObisId DratevexClearEvent = new ObisId(1, 128, 160, 130, 6, 255);

        /// <summary>
        /// ClientId, ProductionId, ManufacturerSerialNo, DeviceId and ManufacturerFirmwareVersion
        /// share 1, 0, 0, 0 and differ only in the fifth value: 4, 3, 5, 9 and 34.
        /// Obis.DeviceIdent0 to DeviceIdent2 take 0 to 2 in that same place.
        /// </summary>
        public static readonly ObisId DratevexClientId = new ObisId(1, 0, 0, 0, 4, 255);

        /// <summary>
        /// Fifth value 4, one below ClearBilling in the 1, 128, 140, 254 group.
        /// </summary>
        public static readonly ObisId DratevexCreateEccKeySystem = new ObisId(1, 128, 140, 254, 4, 255);

        /// <summary>
        /// Fifth value 8 in the 1, 128, 160, 130 group, between ClearEvent at 6 and NumberOfTariffs
        /// at 9.
        /// </summary>
        public static readonly ObisId DratevexInitSecondIndex = new ObisId(1, 128, 160, 130, 8, 255);

        /// <summary>
        /// Fifth value 5 in the 1, 0, 0, 0 group, directly after ClientId at 4.
        /// </summary>
        public static readonly ObisId DratevexManufacturerSerialNo = new ObisId(1, 0, 0, 0, 5, 255);

        /// <summary>
        /// The only ID in this struct with 1 as its second value; a filter on 0 or 128 in that
        /// place misses it.
        /// </summary>
        public static readonly ObisId DratevexMeasurementMode = new ObisId(1, 1, 96, 96, 4, 255);

        /// <summary>
        /// Fifth value 9, the highest in the 1, 128, 160, 130 group.
        /// </summary>
        public static readonly ObisId DratevexNumberOfTariffs = new ObisId(1, 128, 160, 130, 9, 255);

        /// <summary>
        /// Fifth value 3 in the 1, 0, 0, 0 group, directly before ClientId.
        /// </summary>
        public static readonly ObisId DratevexProductionId = new ObisId(1, 0, 0, 0, 3, 255);

        /// <summary>
        /// Shares 1, 128, 140 with ClearBilling and CreateEccKeySystem but has 131 instead of 254
        /// as its fourth value, so it sits outside their group.
        /// </summary>
        public static readonly ObisId DratevexTerminalControlReverse = new ObisId(1, 128, 140, 131, 1, 255);

        /// <summary>
        /// A- Total energy tariff 1
        /// </summary>
        public static readonly ObisId EnergyAminusTariffOne = new ObisId(1, 0, 2, 8, 1, 255);

        /// <summary>
        /// A- Total energy tariff 2
        /// </summary>
        public static readonly ObisId EnergyAminusTariffTwo = new ObisId(1, 0, 2, 8, 2, 255);

        /// <summary>
        /// A- Total energy counter
        /// </summary>
        public static readonly ObisId EnergyAminusTotal = new ObisId(1, 0, 2, 8, 0, 255);

        /// <summary>
        /// A+ Total energy tariff 1
        /// </summary>
        public static readonly ObisId EnergyAplusTariffOne = new ObisId(1, 0, 1, 8, 1, 255);

        /// <summary>
        /// A+ Total energy tariff 2
        /// </summary>
        public static readonly ObisId EnergyAplusTariffTwo = new ObisId(1, 0, 1, 8, 2, 255);

        /// <summary>
        /// A+ Total energy counter
        /// </summary>
        public static readonly ObisId EnergyAplusTotal = new ObisId(1, 0, 1, 8, 0, 255);

        /// <summary>
        /// event code
        /// </summary>
        public static readonly ObisId EventCode = new ObisId(129, 129, 199, 137, 221, 255);

        /// <summary>
        /// fatal error detected
        /// </summary>
        public static readonly ObisId EventFatalError = new ObisId(129, 129, 199, 137, 221, 255);

        /// <summary>
        /// Current Event
        /// </summary>
        public static readonly ObisId EventLog = new ObisId(129, 129, 199, 137, 220, 255);

        /// <summary>
        /// Manipulation detected
        /// </summary>
        public static readonly ObisId EventManipulation = new ObisId(129, 129, 199, 137, 221, 255);

        /// <summary>
        /// phase failure detected
        /// </summary>
        public static readonly ObisId EventPhaseChange = new ObisId(129, 129, 199, 137, 221, 255);

        /// <summary>
        /// the meter has been running asynchronously, Date + time have been corrected
        /// </summary>
        public static readonly ObisId EventTimeAsync = new ObisId(129, 129, 199, 137, 221, 255);

        /// <summary>
        /// Date + time reset
        /// </summary>
        public static readonly ObisId EventTimeChange = new ObisId(129, 129, 199, 137, 221, 255);

        /// <summary>
        /// Differs from CurrentMeterTime only in the last value, 1 instead of 0, and both end in
        /// something other than 255. Swapping them would yield the current time where the old time
        /// is expected.
        /// </summary>
        public static readonly ObisId EventTimeChangeOldTime = new ObisId(1, 0, 0, 9, 11, 1);
        
        /// <summary>
        /// A bitmask, where each bit stands for a specific phase in the meter
        /// </summary>
        public static readonly ObisId EventDataPhaseMask = new ObisId(1, 0, 96, 5, 0, 255);

        /// <summary>
        /// The current operational software version
        /// </summary>
        public static readonly ObisId FirmwareVersion = new ObisId(1, 0, 0, 2, 0, 255);

        /// <summary>
        /// Historic A- and A+ indexes (1 day)
        /// </summary>
        public static readonly ObisId HistoricEnergy1d = new ObisId(1, 0, 1, 8, 0, 96);

        /// <summary>
        /// Historic A- and A+ indexes (30 days)
        /// </summary>
        public static readonly ObisId HistoricEnergy30d = new ObisId(1, 0, 1, 8, 0, 98);

        /// <summary>
        /// Historic A- and A+ indexes (365 days)
        /// </summary>
        public static readonly ObisId HistoricEnergy365d = new ObisId(1, 0, 1, 8, 0, 99);

        /// <summary>
        /// Historic A- and A+ indexes (7 days)
        /// </summary>
        public static readonly ObisId HistoricEnergy7d = new ObisId(1, 0, 1, 8, 0, 97);

        /// <summary>
        /// Which A+/A- level is shown on the lcd
        /// </summary>
        public static readonly ObisId HistoricalValuesOnLcd = new ObisId(129, 129, 199, 140, 4, 255);

        /// <summary>
        /// The active info interface
        /// </summary>
        public static readonly ObisId InfoInterfaceActive = new ObisId(129, 129, 199, 140, 1, 255);

        /// <summary>
        /// The service text which is shown on the display.
        /// </summary>
        public static readonly ObisId InfoText = new ObisId(129, 129, 199, 140, 6, 255);

        /// <summary>
        /// The flag which defines if the manipulation detection is active
        /// </summary>
        public static readonly ObisId IsManipulationDectectionActive = new ObisId(129, 129, 199, 140, 14, 255);

        /// <summary>
        /// The signature value of the last A- value
        /// </summary>
        public static readonly ObisId LastAminusSignature = new ObisId(1, 0, 2, 17, 0, 255);

        /// <summary>
        /// The signature value of the last A+ value
        /// </summary>
        public static readonly ObisId LastAplusSignature = new ObisId(1, 0, 1, 17, 0, 255);

        /// <summary>
        /// Find out if the meter was manipulated
        /// </summary>
        public static readonly ObisId ManipulationEvent = new ObisId(129, 129, 199, 140, 12, 255);

        /// <summary>
        /// A code for a specific value from the meter
        /// </summary>
        public static readonly ObisId ManufacturerPushData = new ObisId(129, 129, 199, 140, 8, 255);

        /// <summary>
        /// Operation mode
        /// </summary>
        public static readonly ObisId OperationModeEdl40 = new ObisId(129, 129, 199, 140, 2, 255);

        /// <summary>
        /// Is the PIN auto fallback active
        /// </summary>
        public static readonly ObisId PinAutoFallbackActive = new ObisId(129, 129, 199, 140, 13, 255);

        /// <summary>
        /// The PIN code
        /// </summary>
        public static readonly ObisId PinCode = new ObisId(129, 129, 199, 140, 11, 255);

        /// <summary>
        /// Is the PIN rule active
        /// </summary>
        public static readonly ObisId PinProtectionActive = new ObisId(129, 129, 199, 140, 10, 255);

        /// <summary>
        /// The meter public key
        /// </summary>
        public static readonly ObisId PublicKey = new ObisId(129, 129, 199, 130, 5, 255);

        /// <summary>
        /// Signed logbook
        /// </summary>
        public static readonly ObisId SignedLogbook = new ObisId(129, 129, 199, 137, 220, 255);

        /// <summary>
        /// The status field contains manipulation and error status bits
        /// </summary>
        public static readonly ObisId StatusWord = new ObisId(1, 0, 96, 5, 5, 255);

        /// <summary>
        /// A bitmask which defines the tariffs which are displayable
        /// on the LCD.
        /// </summary>
        public static readonly ObisId TariffMaskForLcd = new ObisId(129, 129, 199, 140, 7, 255);

        /// <summary>
        /// A reference to the tariff program in use
        /// </summary>
        public static readonly ObisId TariffProgramNumber = new ObisId(1, 0, 0, 2, 2, 255);





        /// <summary>
        /// The OBIS Code of the total active energy in positive direction
        /// </summary>
        public static readonly ObisId TotalActiveEnergyAP = new ObisId(1, 0, 1, 8, 0, 255);

        /// <summary>
        /// The OBIS Code of the active energy in positive direction of tariff 1
        /// </summary>
        public static readonly ObisId ActiveEnergyAPT1 = new ObisId(1, 0, 1, 8, 1, 255);

        /// <summary>
        /// The OBIS Code of the active energy in positive direction of tariff 2
        /// </summary>
        public static readonly ObisId ActiveEnergyAPT2 = new ObisId(1, 0, 1, 8, 2, 255);

        /// <summary>
        /// The OBIS Code of the active energy in positive direction of tariff 3
        /// </summary>
        public static readonly ObisId ActiveEnergyAPT3 = new ObisId(1, 0, 1, 8, 3, 255);

        /// <summary>
        /// The OBIS Code of the active energy in positive direction of tariff 4
        /// </summary>
        public static readonly ObisId ActiveEnergyAPT4 = new ObisId(1, 0, 1, 8, 4, 255);

        /// <summary>
        /// The OBIS Code of the active energy in positive direction of tariff 5
        /// </summary>
        public static readonly ObisId ActiveEnergyAPT5 = new ObisId(1, 0, 1, 8, 5, 255);

        /// <summary>
        /// The OBIS Code of the active energy in positive direction of tariff 6
        /// </summary>
        public static readonly ObisId ActiveEnergyAPT6 = new ObisId(1, 0, 1, 8, 6, 255);

        /// <summary>
        /// The OBIS Code of the active energy in positive direction of tariff 7
        /// </summary>
        public static readonly ObisId ActiveEnergyAPT7 = new ObisId(1, 0, 1, 8, 7, 255);

        /// <summary>
        /// The OBIS Code of the active energy in positive direction of tariff 8
        /// </summary>
        public static readonly ObisId ActiveEnergyAPT8 = new ObisId(1, 0, 1, 8, 8, 255);


        /// <summary>
        /// The OBIS Code of the total active energy in negative direction
        /// </summary>
        public static readonly ObisId TotalActiveEnergyAM = new ObisId(1, 0, 2, 8, 0, 255);

        /// <summary>
        /// The OBIS Code of the active energy in negative direction of tariff 1
        /// </summary>
        public static readonly ObisId ActiveEnergyAMT1 = new ObisId(1, 0, 2, 8, 1, 255);

        /// <summary>
        /// The OBIS Code of the active energy in negative direction of tariff 2
        /// </summary>
        public static readonly ObisId ActiveEnergyAMT2 = new ObisId(1, 0, 2, 8, 2, 255);

        /// <summary>
        /// The OBIS Code of the active energy in negative direction of tariff 3
        /// </summary>
        public static readonly ObisId ActiveEnergyAMT3 = new ObisId(1, 0, 2, 8, 3, 255);

        /// <summary>
        /// The OBIS Code of the active energy in negative direction of tariff 4
        /// </summary>
        public static readonly ObisId ActiveEnergyAMT4 = new ObisId(1, 0, 2, 8, 4, 255);

        /// <summary>
        /// The OBIS Code of the active energy in negative direction of tariff 5
        /// </summary>
        public static readonly ObisId ActiveEnergyAMT5 = new ObisId(1, 0, 2, 8, 5, 255);

        /// <summary>
        /// The OBIS Code of the active energy in negative direction of tariff 6
        /// </summary>
        public static readonly ObisId ActiveEnergyAMT6 = new ObisId(1, 0, 2, 8, 6, 255);

        /// <summary>
        /// The OBIS Code of the active energy in negative direction of tariff 7
        /// </summary>
        public static readonly ObisId ActiveEnergyAMT7 = new ObisId(1, 0, 2, 8, 7, 255);

        /// <summary>
        /// The OBIS Code of the active energy in negative direction of tariff 8
        /// </summary>
        public static readonly ObisId ActiveEnergyAMT8 = new ObisId(1, 0, 2, 8, 8, 255);





        /// <summary>
        /// Used to get the last push record.
        /// </summary>
        public static readonly ObisId PushRecord = new ObisId(1, 0, 98, 10, 255, 255);





        /// <summary>
        /// An instantaneous data set
        /// </summary>
        public static readonly ObisId DratevexInstantaneousData = new ObisId(129, 129, 199, 133, 1, 255);

        /// <summary>
        /// Instantanious Power Current
        /// </summary>
        public static readonly ObisId PowerCurrentAbsolute = new ObisId(1, 0, 15, 7, 0, 255);

        /// <summary>
        /// Instantanious Power Current
        /// </summary>
        public static readonly ObisId PowerPlus = new ObisId(1, 0, 1, 7, 0, 255);

        /// <summary>
        /// Instantanious Power Current
        /// </summary>
        public static readonly ObisId PowerMinus = new ObisId(1, 0, 2, 7, 0, 255);


        /// <summary>
        /// Instantanious Power Positive Direction L1
        /// </summary>
        public static readonly ObisId PowerPlusL1 = new ObisId(1, 0, 21, 7, 0, 255);

        /// <summary>
        /// Instantanious Power Positive Direction L2
        /// </summary>
        public static readonly ObisId PowerPlusL2 = new ObisId(1, 0, 41, 7, 0, 255);

        /// <summary>
        /// Instantanious Power Positive Direction L3
        /// </summary>
        public static readonly ObisId PowerPlusL3 = new ObisId(1, 0, 61, 7, 0, 255);

        /// <summary>
        /// Instantanious Power Negative Direction L1
        /// </summary>
        public static readonly ObisId PowerMinusL1 = new ObisId(1, 0, 22, 7, 0, 255);

        /// <summary>
        /// Instantanious Power Negative Direction L2
        /// </summary>
        public static readonly ObisId PowerMinusL2 = new ObisId(1, 0, 42, 7, 0, 255);

        /// <summary>
        /// Instantanious Power Negative Direction L3
        /// </summary>
        public static readonly ObisId PowerMinusL3 = new ObisId(1, 0, 62, 7, 0, 255);


        /// <summary>
        /// Instantanious Power Q+ L1
        /// </summary>
        public static readonly ObisId PowerQPlusL1 = new ObisId(1, 0, 23, 7, 0, 255);

        /// <summary>
        /// Instantanious Power Q+ L2
        /// </summary>
        public static readonly ObisId PowerQPlusL2 = new ObisId(1, 0, 43, 7, 0, 255);

        /// <summary>
        /// Instantanious Power Q+ L3
        /// </summary>
        public static readonly ObisId PowerQPlusL3 = new ObisId(1, 0, 63, 7, 0, 255);

        /// <summary>
        /// Instantanious Power Q- L1
        /// </summary>
        public static readonly ObisId PowerQMinusL1 = new ObisId(1, 0, 24, 7, 0, 255);

        /// <summary>
        /// Instantanious Power Q- L2
        /// </summary>
        public static readonly ObisId PowerQMinusL2 = new ObisId(1, 0, 44, 7, 0, 255);

        /// <summary>
        /// Instantanious Power Q- L3
        /// </summary>
        public static readonly ObisId PowerQMinusL3 = new ObisId(1, 0, 64, 7, 0, 255);


        /// <summary>
        /// Instantanious Electric Current L1
        /// </summary>
        public static readonly ObisId CurrentL1 = new ObisId(1, 0, 31, 7, 0, 255);

        /// <summary>
        /// Instantanious Electric Current L2
        /// </summary>
        public static readonly ObisId CurrentL2 = new ObisId(1, 0, 51, 7, 0, 255);

        /// <summary>
        /// Instantanious Electric Current L3
        /// </summary>
        public static readonly ObisId CurrentL3 = new ObisId(1, 0, 71, 7, 0, 255);


        /// <summary>
        /// Instantanious Voltage L1
        /// </summary>
        public static readonly ObisId VoltageL1 = new ObisId(1, 0, 32, 7, 0, 255);

        /// <summary>
        /// Instantanious Voltage L2
        /// </summary>
        public static readonly ObisId VoltageL2 = new ObisId(1, 0, 52, 7, 0, 255);

        /// <summary>
        /// Instantanious Voltage L3
        /// </summary>
        public static readonly ObisId VoltageL3 = new ObisId(1, 0, 72, 7, 0, 255);


        /// <summary>
        /// Instantanious Frequency
        /// </summary>
        public static readonly ObisId Frequency = new ObisId(1, 0, 14, 7, 0, 255);


        /// <summary>
        /// Phase angle between U1 and U2
        /// </summary>
        public static readonly ObisId U1U2 = new ObisId(1, 0, 81, 7, 10, 255);

        /// <summary>
        /// Phase angle between U1 and U3
        /// </summary>
        public static readonly ObisId U1U3 = new ObisId(1, 0, 81, 7, 20, 255);

        /// <summary>
        /// Phase angle between I1 and U1
        /// </summary>
        public static readonly ObisId I1U1 = new ObisId(1, 0, 81, 7, 40, 255);

        /// <summary>
        /// Phase angle between I2 and U2
        /// </summary>
        public static readonly ObisId I2U2 = new ObisId(1, 0, 81, 7, 51, 255);

        /// <summary>
        /// Phase angle between I3 and U3
        /// </summary>
        public static readonly ObisId I3U3 = new ObisId(1, 0, 81, 7, 62, 255);
    

        /// <summary>
        /// A push data contaning a meter specific value
        /// </summary>
        public static readonly ObisId DratevexManufacturerSpecificPushData = new ObisId(129, 129, 199, 140, 8, 255);
    }
}
