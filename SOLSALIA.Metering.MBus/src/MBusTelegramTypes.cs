using System;
using System.Collections.Generic;

namespace SOLSALIA.Metering.MBus
{
    /// <summary>
    ///     Base enumeration
    /// </summary>
    public enum BaseType
    {
        /// <summary>
        ///     Unknown base type
        /// </summary>
        Unknown,

        /// <summary>
        ///     String or binary base type
        /// </summary>
        String,

        /// <summary>
        ///     Integer base type; signed, unsigned, BCD
        /// </summary>
        Integer,

        /// <summary>
        ///     Floating point format base type
        /// </summary>
        Float,
    }

    /// <summary>
    ///     Encryption modes
    /// </summary>
    public enum EncryptionMode
    {
        /// <summary>
        ///     Unencrypted telegram frame
        /// </summary>
        NoEncryption = 0,

        /// <summary>
        ///     Encrypted telegram frame; static initialization vector
        /// </summary>
        StaticInitializationVector = 0x04,

        /// <summary>
        ///     Encrypted telegram frame; dynamic initialization vector
        /// </summary>
        DynamicInitializationVector = 0x05,
    }

    /// <summary>
    ///     Function field for primary address 252
    /// </summary>
    public enum FunctionField
    {
        /// <summary>
        ///     Instantaenous value
        /// </summary>
        InstantaneousValue = 0,

        /// <summary>
        ///     Maxium value
        /// </summary>
        MaximumValue = 0x10,

        /// <summary>
        ///     Minimum value
        /// </summary>
        MinimumValue = 0x20,

        /// <summary>
        ///     Value during error state
        /// </summary>
        ValueDuringErrorState = 0x30,
    }

    /// <summary>
    ///     MBus telegram interface
    /// </summary>
    public interface IMBusTelegram
    {
        /// <summary>
        ///     Gets the manufacturer
        /// </summary>
        string Manufacturer { get; }

        /// <summary>
        ///     Gets the meter version
        /// </summary>
        byte Version { get; }

        /// <summary>
        ///     Gets the device type (DLL)
        /// </summary>
        MBusMedium DeviceType { get; }

        /// <summary>
        ///     Gets the meter medium (TPL)
        /// </summary>
        MBusMedium MeterMedium { get; }

        /// <summary>
        ///     Gets the medium
        /// </summary>
        MBusMedium Medium { get; }

        /// <summary>
        ///     Gets the identification number
        /// </summary>
        uint IdentNumber { get; }

        /// <summary>
        ///     Gets the variable data block
        /// </summary>
        List<VariableDataBlock> VariableDataBlocks { get; }
    }

    /// <summary>
    ///     Medium enumeration
    /// </summary>
    public enum MBusMedium
    {
        /// <summary>
        ///     Others
        /// </summary>
        Others = 0x00,

        /// <summary>
        ///     Oil
        /// </summary>
        Oil = 0x01,

        /// <summary>
        ///     Electricity
        /// </summary>
        Electricity = 0x02,

        /// <summary>
        ///     Gas
        /// </summary>
        Gas = 0x03,

        /// <summary>
        ///     Heat
        /// </summary>
        Heat = 0x04,

        /// <summary>
        ///     Steam
        /// </summary>
        Steam = 0x05,

        /// <summary>
        ///     Hot water
        /// </summary>
        HotWater = 0x06,

        /// <summary>
        ///     Water
        /// </summary>
        Water = 0x07,

        /// <summary>
        ///     HeatCostAllocator
        /// </summary>
        HeatCostAllocator = 0x08,

        /// <summary>
        ///     Compressed air
        /// </summary>
        CompressedAir = 0x09,

        /// <summary>
        ///     Cooling load meter – volume measured at return temperature (outlet)
        /// </summary>
        CoolingLoadMeterVolumeMeasuredAtReturnTemperatureOutlet = 0x0A,

        /// <summary>
        ///     Cooling load meter – volume measured at flow temperature (inlet)
        /// </summary>
        CoolingLoadMeterVolumeMeasuredAtFlowTemperatureInlet = 0x0B,

        /// <summary>
        ///     Heat volume – measured at flow temperature (inlet)
        /// </summary>
        HeatVolumeMeasuredAtFlowTemperatureInlet = 0x0C,

        /// <summary>
        ///     Heat/Cooling load meter
        /// </summary>
        HeatCoolingLoadMeter = 0x0D,

        /// <summary>
        ///     Bus / System component
        /// </summary>
        BusSystemComponent = 0x0E,

        /// <summary>
        ///     Unknown medium
        /// </summary>
        UnknownMedium = 0x0F,

        /// <summary>
        ///     Reserved for utility meter 1
        /// </summary>
        ReservedForUtilityMeter1 = 0x10,

        /// <summary>
        ///     Reserved for utility meter 2
        /// </summary>
        ReservedForUtilityMeter2 = 0x11,

        /// <summary>
        ///     Reserved for utility meter 3
        /// </summary>
        ReservedForUtilityMeter3 = 0x12,

        /// <summary>
        ///     Reserved for utility meter 4
        /// </summary>
        ReservedForUtilityMeter4 = 0x13,

        /// <summary>
        ///     Calorivic value
        /// </summary>
        CalorificValue = 0x14,

        /// <summary>
        ///     Hot water – (>90°C)
        /// </summary>
        HotWaterAbove90Degrees = 0x15,

        /// <summary>
        ///     Cold water
        /// </summary>
        ColdWater = 0x16,

        /// <summary>
        ///     Dual water
        /// </summary>
        DualWater = 0x17,

        /// <summary>
        ///     Pressure
        /// </summary>
        Pressure = 0x18,

        /// <summary>
        ///     A/D Converter
        /// </summary>
        AnalogDigitalConverter = 0x19,

        /// <summary>
        ///     Smoke detector
        /// </summary>
        SmokeDetector = 0x1A,

        /// <summary>
        ///     Room sensor
        /// </summary>
        RoomSensor = 0x1B,

        /// <summary>
        ///     Gas detector
        /// </summary>
        GasDetector = 0x1C,

        /// <summary>
        ///     Breaker for electricity
        /// </summary>
        BreakerForElectricity = 0x20,

        /// <summary>
        ///     Valve for gas
        /// </summary>
        ValveForGas = 0x21,

        /// <summary>
        ///     Customer unit
        /// </summary>
        CustomerUnit = 0x25,

        /// <summary>
        ///     Waste water
        /// </summary>
        WasteWater = 0x28,

        /// <summary>
        ///     Garbage
        /// </summary>
        Garbage = 0x29,

        /// <summary>
        ///     Cabon dioxide
        /// </summary>
        CarbonDioxide = 0x2A,

        /// <summary>
        ///     Reserved for system devices
        /// </summary>
        ReservedForSystemDevices = 0x30,

        /// <summary>
        ///     OMS MUC Multi Utility Communication Unit
        /// </summary>
        OmsMuc = 0x31,

        /// <summary>
        ///     OMS unidirectional repeater
        /// </summary>
        OmsUnidirectionalRepeater = 0x32,

        /// <summary>
        ///     OMS bidirectional repeater
        /// </summary>
        OmsBidirectionalRepeater = 0x33,

        /// <summary>
        ///     OMS radio converter (system side)
        /// </summary>
        RadioConverterSystemSide = 0x36,

        /// <summary>
        ///     OMS radio converter meter side
        /// </summary>
        RadioConverterMeterSide = 0x37,
    }

    /// <summary>
    ///     Server ID format
    /// </summary>
    public enum MBusServerIdFormat
    {
        /// <summary>
        ///     ITF_serial_number_ASCII(for optical interface)
        /// </summary>
        ItfAscii = 0,

        /// <summary>
        ///     wired mbus-MUC (Multi Utility Communication Unit)
        /// </summary>
        MucWired = 1,

        /// <summary>
        ///     wireless mbus-MUC (Multi Utility Communication Unit)
        /// </summary>
        MucWireless = 2,
    }

    /// <summary>
    ///     Meter telegram status field
    /// </summary>
    [Flags]
    public enum MBusStatus : byte
    {
        /// <summary>
        ///     No error
        /// </summary>
        Ok = 0,

        /// <summary>
        ///     Counter 1 and 2 are ignored (coded signed binary)
        /// </summary>
        Counter1And2CodedSignedBinary = 0x01,

        /// <summary>
        ///     Counter 1 and 2 are ignored (stored at fixed date)
        /// </summary>
        Counter1And2StoredAtFixedDate = 0x02,

        /// <summary>
        ///     Power low
        /// </summary>
        PowerLow = 0x04,

        /// <summary>
        ///     Permanent error
        /// </summary>
        PermanentError = 0x08,

        /// <summary>
        ///     Temporary error
        /// </summary>
        TemporaryError = 0x10,
    }

    /// <summary>
    ///     Meter telegram content field
    /// </summary>
    public enum MeterTelegramContents
    {
        /// <summary>
        ///     Standard frame
        /// </summary>
        Standard = 0,

        /// <summary>
        ///     Signed
        /// </summary>
        Signed = 1,

        /// <summary>
        ///     Static
        /// </summary>
        Static = 2,

        /// <summary>
        ///     Reserved
        /// </summary>
        Reserved = 3,
    }

    /// <summary>
    ///     Specific value type flags
    /// </summary>
    public enum SpecificValueType
    {
        /// <summary>
        ///     None specified
        /// </summary>
        None,

        /// <summary>
        ///     Type G
        /// </summary>
        TypeG,

        /// <summary>
        ///     Type F
        /// </summary>
        TypeF,

        /// <summary>
        ///     Duration time/usage, gas reserved in ELS
        /// </summary>
        DurationValue1,
    }

    /// <summary>
    ///     Storage number mode
    /// </summary>
    public enum StorageNumberMatchingMode
    {
        /// <summary>
        ///     None specified
        /// </summary>
        None,

        /// <summary>
        ///     Stored current (instantaneous) value
        /// </summary>
        CurrentValue,

        /// <summary>
        ///     Stored recent (momentary) value
        /// </summary>
        RecentValue,

        /// <summary>
        ///     Valid at any specified date
        /// </summary>
        SetDateValue,
    }

    /// <summary>
    ///     The direction of a telegram
    /// </summary>
    public enum TelegramDirection
    {
        /// <summary>
        ///     Unknown/unspecified
        /// </summary>
        Unknown = 0x00,

        /// <summary>
        ///     Master to slave or client to server
        /// </summary>
        Calling = 0x01,

        /// <summary>
        ///     Slave to master or server to client
        /// </summary>
        Reply = 0x02,
    }

    /// <summary>
    ///     Telegram format
    /// </summary>
    public enum TelegramFormat
    {
        /// <summary>
        ///     Invalid/unknown telegram frame
        /// </summary>
        Invalid,

        /// <summary>
        ///     Single character telegram frame (Ack)
        /// </summary>
        SingleCharacter,

        /// <summary>
        ///     Short frame
        /// </summary>
        ShortFrame,

        /// <summary>
        ///     Control frame
        /// </summary>
        ControlFrame,

        /// <summary>
        ///     Long frame
        /// </summary>
        LongFrame,
    }

    /// <summary>
    ///     Type/length
    /// </summary>
    public enum TypeLength
    {
        /// <summary>
        ///     No data
        /// </summary>
        NoData,

        /// <summary>
        ///     8 Bit Integer
        /// </summary>
        Integer8,

        /// <summary>
        ///     16 Bit Integer
        /// </summary>
        Integer16,

        /// <summary>
        ///     24 Bit Integer
        /// </summary>
        Integer24,

        /// <summary>
        ///     32 Bit Integer
        /// </summary>
        Integer32,

        /// <summary>
        ///     32 Bit Real
        /// </summary>
        Real32,

        /// <summary>
        ///     48 Bit Integer
        /// </summary>
        Integer48,

        /// <summary>
        ///     64 Bit Integer
        /// </summary>
        Integer64,

        /// <summary>
        ///     Selection for Readout
        /// </summary>
        SelectionforReadout,

        /// <summary>
        ///     2 digit BCD
        /// </summary>
        Bcd2Digit,

        /// <summary>
        ///     4 digit BCD
        /// </summary>
        Bcd4Digit,

        /// <summary>
        ///     6 digit BCD
        /// </summary>
        Bcd6Digit,

        /// <summary>
        ///     8 digit BCD
        /// </summary>
        Bcd8Digit,

        /// <summary>
        ///     Variable Length
        /// </summary>
        VariableLength,

        /// <summary>
        ///     12 digit BCD
        /// </summary>
        Bcd12Digit,

        /// <summary>
        ///     Special Functions
        /// </summary>
        SpecialFunctions,
    }

    /// <summary>
    ///     Variable length types
    /// </summary>
    public enum VariableLengthType
    {
        /// <summary>
        ///     No matching value
        /// </summary>
        None,

        /// <summary>
        ///     ASCII string with LSD first
        /// </summary>
        AsciiString,

        /// <summary>
        ///     positiv BCD number
        /// </summary>
        PositiveBcd,

        /// <summary>
        ///     negativ BCD number
        /// </summary>
        NegativBcd,

        /// <summary>
        ///     Binary number with LSB first [0 +n]
        /// </summary>
        BinaryNumber,

        /// <summary>
        ///     IEEE 754 Floating Point Number [-n 0 +n]
        /// </summary>
        FloatingPointNumber,
    }
}
