using System;

namespace SOLSALIA.Metering.Obis
{
    /// <summary>
    /// Provides OBIS IDs for MUC functions that are not defined as native OBIS IDs.
    /// </summary>
    public struct ObisMucCustom
    {
        #region Data Mirror

        /// <summary>
        /// Get the current operation mode of the meter (simulation or data mirror)
        /// </summary>
        public static readonly ObisId DataMirrorMeterMode = new ObisId(153, 153, 1, 0, 0, 255);

        #endregion Data Mirror

        #region Data Collector

        /// <summary>
        /// Get or set the amount of order periods for the data collector
        /// </summary>
        public static readonly ObisId DataCollectorPeriodCount = new ObisId(153, 153, 2, 0, 0, 255);

        #endregion Data Collector

        #region Meter

        /// <summary>
        /// Get-, Set- / Action-Method for the meter parameters
        /// </summary>
        public static readonly ObisId MeterParameters = new ObisId(153, 153, 3, 0, 0, 255);

        /// <summary>
        /// Get-Method to read the meter instantaneous values
        /// </summary>
        public static readonly ObisId MeterRegister = new ObisId(153, 153, 3, 1, 0, 255);

        /// <summary>
        /// Get-, Set, Action-Method for the AMR event protocol
        /// </summary>
        public static readonly ObisId MeterEventLog = new ObisId(153, 153, 3, 2, 0, 255);

        /// <summary>
        /// Get or Set the tariff data used by the meter
        /// </summary>
        public static readonly ObisId TariffData = new ObisId(153, 153, 4, 0, 0, 255);

        #endregion Meter

        #region Meter DHCP

        /// <summary>
        /// Every ID in this struct starts with 153, 153, and the third value selects the area.
        /// Within an area, 255 as the last value names the parameter set, while DhcpRequestNtp to
        /// DhcpVendorEncapsulatedOptions take 1 to 4 there for single options.
        /// </summary>
        public static readonly ObisId DhcpParameters = new ObisId(153, 153, 5, 0, 0, 255);

        public static readonly ObisId DhcpRequestNtp = new ObisId(153, 153, 5, 0, 0, 1);

        public static readonly ObisId DhcpUserClass = new ObisId(153, 153, 5, 0, 0, 2);

        public static readonly ObisId DhcpVendorClassIdentifier = new ObisId(153, 153, 5, 0, 0, 3);

        public static readonly ObisId DhcpVendorEncapsulatedOptions = new ObisId(153, 153, 5, 0, 0, 4);

        #endregion

        #region Meter web server

        /// <summary>
        /// Enable or disable the meter web server
        /// </summary>
        public static readonly ObisId WebParameters = new ObisId(153, 153, 6, 0, 0, 255);

        /// <summary>
        /// Shares its first five values with WebParameters; only the last value, 1 against 255,
        /// separates this single flag from the parameter set.
        /// </summary>
        public static readonly ObisId WebActive = new ObisId(153, 153, 6, 0, 0, 1);

        #endregion Meter web server

        #region Meter device types

        /// <summary>
        /// Last value 255 selects the device type parameter set; DeviceTypeForceEthernetDevice
        /// below uses 1 for its single entry.
        /// </summary>
        public static readonly ObisId DeviceTypeParameters = new ObisId(153, 153, 7, 0, 0, 255);

        public static readonly ObisId DeviceTypeForceEthernetDevice = new ObisId(153, 153, 7, 0, 0, 1);

        #endregion Meter

        #region Meter user management

        /// <summary>
        /// Last value 255 names the set, while the admin and reader entries below use 1 and 2.
        /// </summary>
        public static readonly ObisId SimpleUserParameters = new ObisId(153, 153, 8, 0, 0, 255);

        public static readonly ObisId SimpleUserAdminPassword = new ObisId(153, 153, 8, 0, 0, 1);

        public static readonly ObisId SimpleUserReaderPassword = new ObisId(153, 153, 8, 0, 0, 2);

        #endregion Meter

        #region Logging / Diagnosis

        /// <summary>
        /// LogFile ends in 255, while LogFileCurrent ends in 0, so the two are distinct.
        /// LogFileLast1 to LogFileLast3 use 1 to 3, and the entries from LogFileConfig to
        /// LogFileContent use 224, 225 and 240 to 242.
        /// </summary>
        public static readonly ObisId LogFile = new ObisId(153, 153, 9, 0, 0, 255);

        public static readonly ObisId LogFileCurrent = new ObisId(153, 153, 9, 0, 0, 0);

        public static readonly ObisId LogFileLast1 = new ObisId(153, 153, 9, 0, 0, 1);

        public static readonly ObisId LogFileLast2 = new ObisId(153, 153, 9, 0, 0, 2);

        public static readonly ObisId LogFileLast3 = new ObisId(153, 153, 9, 0, 0, 3);

        public static readonly ObisId LogFileConfig = new ObisId(153, 153, 9, 0, 0, 224);

        public static readonly ObisId LogFileDatabase = new ObisId(153, 153, 9, 0, 0, 225);

        public static readonly ObisId LogFileSystemState = new ObisId(153, 153, 9, 0, 0, 240);

        public static readonly ObisId LogFileName = new ObisId(153, 153, 9, 0, 0, 241);

        public static readonly ObisId LogFileContent = new ObisId(153, 153, 9, 0, 0, 242);
    
        #endregion

        #region Meter interface

        /// <summary>
        /// Get or set the meter interface type when meter add has become obsolete
        /// </summary>
        public static readonly ObisId MeterInterfaceType = new ObisId(153, 153, 10, 0, 0, 255);

        /// <summary>
        /// Get or Set the type of a meter interface if it is the first meter the slave
        /// </summary>
        public static readonly ObisId MeterType = new ObisId(153, 153, 11, 0, 0, 255);

        /// <summary>
        /// Get or set the meters address when meter add has become obsolete
        /// </summary>
        public static readonly ObisId MeterAddress = new ObisId(153, 153, 12, 0, 0, 255);

        /// <summary>
        /// Get or Set the IEC 62056-21 parametrization when meter add has become obsolete
        /// </summary>
        public static readonly ObisId MeterCommunicationParameters = new ObisId(153, 153, 13, 0, 0, 255);
        #endregion

        #region GPRS
        /// <summary>
        /// Read SIM PIN authentication state
        /// </summary>
        public static readonly ObisId GprsPinState = new ObisId(153, 153, 14, 0, 0, 1);

        /// <summary>
        /// Read SIM network registration state
        /// </summary>
        public static readonly ObisId GprsNetworkRegistrationState = new ObisId(153, 153, 14, 0, 0, 2);

        /// <summary>
        /// Read SIM provider name
        /// </summary>
        public static readonly ObisId GprsProviderName = new ObisId(153, 153, 14, 0, 0, 3);

        /// <summary>
        /// Read SIM radio access technology
        /// </summary>
        public static readonly ObisId GprsRadioAccessTechnology = new ObisId(153, 153, 14, 0, 0, 4);

        /// <summary>
        /// Read SIM last error message
        /// </summary>
        public static readonly ObisId GprsErrorMessage = new ObisId(153, 153, 14, 0, 0, 5);
        #endregion

        #region Miscellaneous

        /// <summary>
        /// Get the instantaneous values and the raw data records
        /// </summary>
        public static readonly ObisId InstantaneousDataWithRaw = new ObisId(153, 153, 15, 0, 0, 1);

        /// <summary>
        /// Third value 16 is shared by the PadPuls entries (1 and 2) and the M-Bus scan and read
        /// entries (16 to 22); the last value alone separates them.
        /// </summary>
        public static readonly ObisId PadPulsParamRead = new ObisId(153, 153, 16, 0, 0, 1);

        public static readonly ObisId PadPulsParamWrite = new ObisId(153, 153, 16, 0, 0, 2);

        public static readonly ObisId MBusStartPrimaryScan = new ObisId(153, 153, 16, 0, 0, 16);

        public static readonly ObisId MBusStartSecondaryScan = new ObisId(153, 153, 16, 0, 0, 17);

        public static readonly ObisId MBusStopScan = new ObisId(153, 153, 16, 0, 0, 18);

        public static readonly ObisId MBusGetScanStatus = new ObisId(153, 153, 16, 0, 0, 19);

        public static readonly ObisId MBusReadDevicePrimary = new ObisId(153, 153, 16, 0, 0, 20);

        public static readonly ObisId MBusReadDeviceSecondary = new ObisId(153, 153, 16, 0, 0, 21);

        public static readonly ObisId MBusStartPrimarySecondaryScan = new ObisId(153, 153, 16, 0, 0, 22);

        /// <summary>
        /// Third value 17 is shared by the RS485 config entries (1 and 2) and the LMN entries (3
        /// and 4).
        /// </summary>
        public static readonly ObisId Rs485ConfigRead = new ObisId(153, 153, 17, 0, 0, 1);

        public static readonly ObisId Rs485ConfigWrite = new ObisId(153, 153, 17, 0, 0, 2);

        public static readonly ObisId LmnGetDeviceList = new ObisId(153, 153, 17, 0, 0, 3);

        public static readonly ObisId LmnScan = new ObisId(153, 153, 17, 0, 0, 4);

        /// <summary>
        /// M-Bus config read and write use third value 18, apart from the M-Bus scan and read
        /// entries under 16.
        /// </summary>
        public static readonly ObisId MBusConfigRead = new ObisId(153, 153, 18, 0, 0, 1);

        public static readonly ObisId MBusConfigWrite = new ObisId(153, 153, 18, 0, 0, 2);
        
        /// <summary>
        /// Gets serial port list ([0]="COM1")
        /// </summary>
        public static readonly ObisId GetSerialPortList = new ObisId(153, 153, 19, 0, 0, 1);

        /// <summary>
        /// Send server id - update server list
        /// </summary>
        public static readonly ObisId WriteServerIdUpdateList = new ObisId(153, 153, 20, 0, 0, 1);
        
        public static readonly ObisId DefaultSensorConfig = new ObisId(153, 153, 21, 0, 0, 1);

        /// <summary>
        /// IptWatchdogInterval and IptSmgwSocksProxy share third value 22 and differ only in the
        /// last value, 1 against 2.
        /// </summary>
        public static readonly ObisId IptWatchdogInterval = new ObisId(153, 153, 22, 0, 0, 1);

        public static readonly ObisId IptSmgwSocksProxy = new ObisId(153, 153, 22, 0, 0, 2);
        
        public static readonly ObisId LoggingConfig = new ObisId(153, 153, 23, 0, 0, 1);

        /// <summary>
        /// The ModbusSlave entries share third value 24 and use 1 to 3 as the last value.
        /// </summary>
        public static readonly ObisId ModbusSlaveConfig = new ObisId(153, 153, 24, 0, 0, 1);

        public static readonly ObisId ModbusSlaveGetRegisterValues = new ObisId(153, 153, 24, 0, 0, 2);

        public static readonly ObisId ModbusSlaveGetObisList = new ObisId(153, 153, 24, 0, 0, 3);

        /// <summary>
        /// ExecutePush and DownloadPushData share third value 25 and differ only in the last value,
        /// 1 against 2.
        /// </summary>
        public static readonly ObisId ExecutePush = new ObisId(153, 153, 25, 0, 0, 1);

        public static readonly ObisId DownloadPushData = new ObisId(153, 153, 25, 0, 0, 2);
        #endregion
    }
}
