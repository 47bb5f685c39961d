/*
 * Collects vendor-specific register addresses as ObisId values for the device's register read and
 * write calls, for example the measurement mode access in ProductionParameters. Each value is
 * built by an explicit cast from a 48-bit ulong literal. Most entries share their first four
 * bytes, differ in the fifth and end in FF. The fields are public static and are grouped by the
 * function their names point to.
 */
using SOLSALIA.Metering.Obis;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
	public static class VendorSpecificRegisterIds
	{
		/// <summary>
		/// Each literal has twelve hex digits, so it fills the low six bytes of the ulong before
		/// the conversion to ObisId.
		/// </summary>
		public static ObisId GenerateKeys = (ObisId)0x01808CFE04FFUL;
		public static ObisId ClearBilling = (ObisId)0x01808CFE05FFUL;
		public static ObisId InitSecondIndex = (ObisId)0x0180A08208FFUL;
		public static ObisId ClearErrorWord = (ObisId)0x0100616100FFUL;
		public static ObisId InitMeter = (ObisId)0x00000A0000FFUL;
		/// <summary>
		/// ProductionParameters reads and writes this register as a single byte.
		/// </summary>
		public static ObisId MeasurementMode = (ObisId)0x0101606004FFUL;

		public static ObisId DeviceId = (ObisId)0x0100000009FFUL;
		public static ObisId DeviceClass = (ObisId)0x8181C78202FFUL;

		public static ObisId TariffEnabled = (ObisId)0x0101606005FFUL;
		/// <summary>
		/// Same literal as TariffEnabled except for the last byte, which makes the two separate
		/// ids.
		/// </summary>
		public static ObisId TariffEnabledEhz = (ObisId)0x0101606005FEUL;

		public static ObisId ManufacturerId = (ObisId)0x8181C78203FFUL;
		public static ObisId ManufacturerSerialNumber = (ObisId)0x0100000005FFUL;
		/// <summary>
		/// Differs from ManufacturerSerialNumber only in the fifth byte.
		/// </summary>
		public static ObisId ManufacturerSerialNumberPlugin = (ObisId)0x0100000006FFUL;
	
		public static ObisId MeterType = (ObisId)0x0101606006FFUL;
		public static ObisId HardwareVersion = (ObisId)0x0101606007FFUL;

		public static ObisId ClearApplicationEeprom = (ObisId)0x0101606011FFUL;

		public static ObisId PushDataOnInfoInterface = (ObisId)0x0101606014FFUL;
		
		public static ObisId EnableLmnPushOption = (ObisId)0x0101606016FFUL;
		public static ObisId EnableLmnPush = (ObisId)0x0101606015FFUL;
        /// <summary>
        /// These three entries continue the shared prefix used by most entries here, with fifth
        /// bytes in sequence.
        /// </summary>
        public static ObisId DinRailBabContractId = (ObisId)0x0101606081FFUL;
        public static ObisId DinRailBabSmartCardUid = (ObisId)0x0101606082FFUL;
        public static ObisId DinRailBabTransactionId = (ObisId)0x0101606083FFUL;

        public static ObisId DratevexBabVendorSpecificList3 = (ObisId)0x0101606021FFUL;
		public static ObisId DratevexVendorSpecificInfoList = (ObisId)0x0101606020FFUL;

		/// <summary>
		/// The four Bluetooth production entries take consecutive values in the fifth byte.
		/// </summary>
		public static ObisId EhzEnableBluetoothProduction = (ObisId)0x0101606090FFUL;
		public static ObisId EhzBluetoothMode = (ObisId)0x0101606091FFUL;
		public static ObisId EhzBluetoothResetIntervalProduction = (ObisId)0x0101606092FFUL;
		public static ObisId EhzBluetoothNoComResetIntervalProduction = (ObisId)0x0101606093FFUL;

		public static ObisId EhzTransparentModeMeterProduction = (ObisId)0x0101606098FFUL;
		public static ObisId EhzTransparentModeBluetooth = (ObisId)0x0101606099FFUL;

		public static ObisId EhzDeviceType = (ObisId)0x0101606097FFUL;
		public static ObisId InfoInterfaceMode = (ObisId)0x010160609AFFUL;
		public static ObisId InfoInterfaceBaudrate = (ObisId)0x010160609BFFUL;
		public static ObisId InfoInterfaceListConfiguration = (ObisId)0x010160609CFFUL;
		public static ObisId DeviceIdSwitch = (ObisId)0x010160609DFFUL;

        /// <summary>
        /// DVS74 Firmware version
        /// </summary>
        public static ObisId Dvs74FirmwareVersion = (ObisId)0x0100000200FFUL;

        /// <summary>
        /// DVS74 Status information
        /// </summary>
        public static ObisId Dvs74StatusWord = (ObisId)0x0100600501FFUL;

        /// <summary>
        /// DVS74 Power factor (Wirk-/Scheinleistung)
        /// </summary>
        public static ObisId Dvs74TotalPowerFactor = (ObisId)0x01000D0700FFUL;

        /// <summary>
        /// DVS74 Power factor L1 (Wirk-/Scheinleistung)
        /// </summary>
        public static ObisId Dvs74PowerFactorL1 = (ObisId)0x0100210700FFUL;

        /// <summary>
        /// DVS74 Power factor L2 (Wirk-/Scheinleistung)
        /// </summary>
        public static ObisId Dvs74PowerFactorL2 = (ObisId)0x0100350700FFUL;

        /// <summary>
        /// DVS74 Power factor L3 (Wirk-/Scheinleistung)
        /// </summary>
        public static ObisId Dvs74PowerFactorL3 = (ObisId)0x0100490700FFUL;

        /// <summary>
        /// Default tariff activation by terminal
        /// </summary>
        public static ObisId DefaultTariffActivationByTerminalBz = (ObisId)0x0101606017FFUL;
    }
}
