/*
 * Declares the enums and certificate callback delegates shared by the base-meter code: result
 * codes, network and request states, meter status and tariff bits, secure-message commands, cipher
 * suites, and device-class and register-category filters. In the flag enums, composite members are
 * unions of single-bit members, so a mask can be tested with bitwise AND.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
    /// <summary>
    /// Values are 64-bit. 1 to 4 are small locally defined codes, while the rest share the upper
    /// bytes 0x00008181C7C7 and differ in the last two bytes: FD00 for Ok and FExx for most errors.
    /// Members are not in numeric order.
    /// </summary>
    public enum ResultCode : UInt64
    {
        Unknown = 0,
        UnsupportedRegister = 0x0000000000000001,
        UnsupportedCosemClass = 0x0000000000000002,
        NotConnected = 0x0000000000000003,
        InvalidSmlFile = 0x0000000000000004,

        Ok = 0x00008181C7C7FD00,
        Error = 0x00008181C7C7FE00,
        UnknownSmlIdentifier = 0x00008181C7C7FE01,
        AuthError = 0x00008181C7C7FE02,
        ServerIdNotReachable = 0x00008181C7C7FE03,
        SetParamError = 0x00008181C7C7FE05,
        GetParamError = 0x00008181C7C7FE06,
        UnexpectedMessage = 0x00008181C7C7FE0D,
        UnknownObject = 0x00008181C7C7FE0E,
        SetParamDatatypeError = 0x00008181C7C7FE0F,
        EmptyProfile = 0x00008181C7C7FE11,
        ProfileEndBeforeBegin = 0x00008181C7C7FE12,
        NoDataInTimeRange = 0x00008181C7C7FE13,
        BreadcastNotSupported = 0x00008181C7C7FE0C,
        ChecksumError = 0x00008181C7C7FE0B,
        OptionalElementNotSupported = 0x00008181C7C7FE10,
        OrderNotExecuted = 0x00008181C7C7FE0A,
        ValueSuppliedIsOutsidePermissibleRange = 0x00008181C7C7FE09,
        /// <summary>
        /// DataNotAvailable ends in E001, outside the FExx block that the other error codes use.
        /// </summary>
        DataNotAvailable = 0x00008181C7C7E001,
        Busy = 0x00008181C7C7FE15,
    }

    /// <summary>
    /// Implicit values run 0 to 5 in declaration order, so inserting a member shifts every later
    /// value.
    /// </summary>
    public enum LocalMeterNetworkStatus
    {
        Offline = 0,
        Idle,
        DeviceCommunication,
        DiscoverNewDevices,
        DiscoverDisconnectedDevices,
        Suspend
    }

    /// <summary>
    /// Values skip 1 and 3; casting an unlisted number such as 1 yields an unnamed value, not an
    /// error.
    /// </summary>
    public enum DratevexMeterConnectionType
    {
        DirectConnected = 0,
        CurrentTransformer230 = 2,
        CurrentTransformer58 = 4
    }

    /// <summary>
    /// Values are ordinals, not the pulse counts in the names: PulseConst_1000 is 2 and
    /// PulseConst_100000 is 5.
    /// </summary>
    public enum ImpulseConstant
    {
        PulseConst_200 = 0,
        PulseConst_500,
        PulseConst_1000,
        PulseConst_5000,
        PulseConst_10000,
        PulseConst_100000
    }

    /// <summary>
    /// Implicit values run 0 to 7, from Read through DiscoverDevices.
    /// </summary>
    public enum DeviceRequestType
    {
        Read = 0,
        Write,
        Connect,
        Disconnect,
        Action,
        Suspend,
        Resume,
        DiscoverDevices
    }

    /// <summary>
    /// Bits combine in one 32-bit word, e.g. BaseMeter with VoltageL1 gives 0x00040004.
    /// </summary>
    [System.Flags]
    public enum StatusWord : uint
    {
        BaseMeter = 0x00000004,
        Anlauf = 0x00000100,
        MagneticManipulation = 0x00000200,
        MechanicManipulation = 0x00000400,
        EnergyDirectionTotal = 0x00000800,
        EnergyDirectionL1 = 0x00001000,
        EnergyDirectionL2 = 0x00002000,
        EnergyDirectionL3 = 0x00004000,
        RotatingField = 0x00008000,
        ReturnStop = 0x00010000,
        CalibrationRelatedError = 0x00020000,
        VoltageL1 = 0x00040000,
        VoltageL2 = 0x00080000,
        VoltageL3 = 0x00100000,
    }

    /// <summary>
    /// Single-bit byte flags; Import with Export gives 0x18.
    /// </summary>
    [System.Flags]
    public enum TariffConfiguration : byte
    {
        None = 0,
        OnActivationUseT1 = 0x02,
        Export = 0x08,
        Import = 0x10,
    }

    /// <summary>
    /// Not a flag set: each mode is a fixed byte, although MM2's 0x0A equals the bits of MM1 (0x08)
    /// and MM3 (0x02) together.
    /// </summary>
    public enum MeasurmentMode : byte
    {
        MM1_ImportReverseLocking = 0x08,
        MM2_ImportExport = 0x0A,
        MM3_ExportLocking = 0x02,
        MM4_Export = 0x01,
    }

    [Flags]
    public enum RegisterAccess
    {
        Read = 0x01,
        Write = 0x02,
        /// <summary>
        /// ReadWrite is 3, so a HasFlag test for Read also matches it.
        /// </summary>
        ReadWrite = Read | Write
    }
    public delegate int ClientCertificateSelectionCallbackDelegate(X509CertificateCollection[] clientCertificates, X509CertificateCollection serverCertificate);
    public delegate bool ServerCertificateValidationCallbackDelegate(X509CertificateCollection serverCertificate);
    /// <summary>
    /// Implicit values 0 to 2, with an invalid key reported apart from a general failure.
    /// </summary>
    public enum CryptoParamResult
    {
        Succeeded,
        Failed,
        FailedInvalidKey
    }
}

namespace SOLSALIA.Metering.LMN.BaseMeter.SymMessages
{
    /// <summary>
    /// Each response code is its request code plus 0x80, so the top bit marks a response: Req_3 is
    /// 0x03 and Res_3 is 0x83.
    /// </summary>
    public enum SymMessageCommand : byte
    {
        Req_1_TransmissionCounter = 0x01,
        Res_1_TransmissionCounter = Req_1_TransmissionCounter + 0x80,
        Req_2_GetAlgorithms = 0x02,
        Res_2_GetAlgorithms = Req_2_GetAlgorithms + 0x80,
        Req_3_SetMeterCertKey = 0x03,
        Res_3_SetMeterCertKey = Req_3_SetMeterCertKey + 0x80,
        Req_4_SetGatewayCert = 0x04,
        Res_4_SetGatewayCert = Req_4_SetGatewayCert + 0x80,
        Req_5_GetMaxFragmentLen = 0x05,
        Res_5_GetMaxFragmentLen = Req_5_GetMaxFragmentLen + 0x80,
    }
    /// <summary>
    /// Values are the fragment lengths themselves: 512, 1024 or 2048.
    /// </summary>
    public enum FragmentLength : uint
    {
        L_512 = 512,
        L_1024 = 1024,
        L_2048 = 2048
    }

    /// <summary>
    /// Values are the two-byte TLS cipher suite identifiers of the named suites, stored as ushort.
    /// </summary>
    public enum CypherSuites : ushort
    {
        TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256 = 0xC023,
        TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384 = 0xC024,
        TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA256 = 0xC025
    }

    /// <summary>
    /// The low bit separates ENC (0) from MAC (1), and the high nibble separates the K pair (0x0_)
    /// from the L pair (0x1_).
    /// </summary>
    public enum CmacType : byte
    {
        KENC = 0x00,
        KMAC = 0x01,
        LENC = 0x10, // 0x10
        LMAC = 0x11 // 0x11
    }
}

namespace SOLSALIA.Metering.LMN.BaseMeter.Utils
{
    /// <summary>
    /// allows us to filter outputs by device class e.g. "this command is not valid for socked devices"
    /// </summary>
    [Flags]
    public enum DeviceClass
    {
        /// <summary>
        /// The low byte 0x00FF holds the eight Slp variants and the next byte 0xFF00 the matching
        /// eight Rlm variants, one bit each.
        /// </summary>
        Unknown = 0,
        SlpThreePhaseSocket = 0x0001,
        SlpAcSocket = 0x0002,
        SlpThreePhaseGridOptionSocket = 0x0004,
        SlpAcGridOptionSocket = 0x0008,
        SlpThreePhaseThreePointFixed = 0x0010,
        SlpAcThreePointFixed = 0x0020,
        SlpThreePhaseGridOptionThreePointFixed = 0x0040,
        SlpAcGridOptionThreePointFixed = 0x0080,

        RlmThreePhaseSocket = 0x0100,
        RlmAcSocket = 0x0200,
        RlmThreePhaseGridOptionSocket = 0x0400,
        RlmAcGridOptionSocket = 0x0800,
        RlmThreePhaseThreePointFixed = 0x1000,
        RlmAcThreePointFixed = 0x2000,
        RlmThreePhaseGridOptionThreePointFixed = 0x4000,
        RlmAcGridOptionThreePointFixed = 0x8000,

        /// <summary>
        /// All is 0x0000FFFF: every Slp and Rlm variant, but none of the Tariff, Production,
        /// DRATEVEX or Exclude bits above it.
        /// </summary>
        All = SlpThreePhaseSocket | SlpAcSocket | SlpThreePhaseGridOptionSocket | SlpAcGridOptionSocket | SlpThreePhaseThreePointFixed | SlpAcThreePointFixed | SlpThreePhaseGridOptionThreePointFixed | SlpAcGridOptionThreePointFixed
                  | RlmThreePhaseSocket | RlmAcSocket | RlmThreePhaseGridOptionSocket | RlmAcGridOptionSocket | RlmThreePhaseThreePointFixed | RlmAcThreePointFixed | RlmThreePhaseGridOptionThreePointFixed | RlmAcGridOptionThreePointFixed,

        Slp = SlpThreePhaseSocket | SlpAcSocket | SlpThreePhaseGridOptionSocket | SlpAcGridOptionSocket | SlpThreePhaseThreePointFixed | SlpAcThreePointFixed | SlpThreePhaseGridOptionThreePointFixed | SlpAcGridOptionThreePointFixed,
        Rlm = RlmThreePhaseSocket | RlmAcSocket | RlmThreePhaseGridOptionSocket | RlmAcGridOptionSocket | RlmThreePhaseThreePointFixed | RlmAcThreePointFixed | RlmThreePhaseGridOptionThreePointFixed | RlmAcGridOptionThreePointFixed,

        /// <summary>
        /// Grid works out to 0xCCCC, the grid-option socket and three-point-fixed bits of both
        /// families.
        /// </summary>
        Grid = SlpThreePhaseGridOptionSocket | SlpAcGridOptionSocket | SlpThreePhaseGridOptionThreePointFixed | SlpAcGridOptionThreePointFixed | RlmThreePhaseGridOptionSocket | RlmAcGridOptionSocket | RlmThreePhaseGridOptionThreePointFixed | RlmAcGridOptionThreePointFixed,

        /// <summary>
        /// Common is 0x0033, the Slp variants without grid option; it includes no Rlm bit.
        /// </summary>
        Common = SlpThreePhaseSocket | SlpAcSocket | SlpThreePhaseThreePointFixed | SlpAcThreePointFixed,
        
        /// <summary>
        /// From here on each member is a single bit above 0xFFFF, so it can be ORed into a variant
        /// mask without clashing.
        /// </summary>
        Tariff = 0x00010000,
        Production = 0x00020000,

        DRATEVEX = 0x00040000,
        DratevexBab = 0x00080000,
        DratevexDinRailBab = 0x00100000,
        DratevexEhz = 0x00200000,

        ExcludeOnBab = 0x00400000,
        ExcludeOnEhz = 0x00800000,
        ExcludeOnBz = 0x01000000,
    }

    /// <summary>
    /// Eleven single-bit categories with values 1 through 1024, which combine into one mask.
    /// </summary>
    [Flags]
    public enum RegisterCategory
    {
        Status = 1 << 0,
        DeviceInfo = 1 << 1,

        BasicVariant = 1 << 2,

        HistoricConsumption = 1 << 3,

        RlmOption = 1 << 4,

        GridOption = 1 << 5,

        Parameter = 1 << 6,

        ProductionParameter = 1 << 7,

        DratevexDinRailBab = 1 << 8,

        FileTransfer = 1 << 9,

        Webservice = 1 << 10
    }

    public enum TariffConfig
    {
        NotActive = 0,
        Import = 1,
        Export = 2,
        /// <summary>
        /// ImportAndExport is 3, the union of Import and Export; NotActive is 0, so a HasFlag test
        /// against it is always true.
        /// </summary>
        ImportAndExport = Import | Export,
    }

    /// <summary>
    /// Uses the same bit values as TariffConfiguration: EnableImport 0x10, EnableExport 0x08 and
    /// TerminalMode 0x02.
    /// </summary>
    public enum TariffConfigurationRegister
    {
        EnableImport = 0x10,
        EnableExport = 0x08,
        TerminalMode = 0x02,
        /// <summary>
        /// 0x1A is exactly those three bits ORed together: 0x10 | 0x08 | 0x02.
        /// </summary>
        ValidValues = 0x1A
    }
}
