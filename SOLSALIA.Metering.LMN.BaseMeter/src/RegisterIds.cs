/*
 * Names the register identifiers used across the base meter code and describes how each register
 * is handled. RegisterIds turns fixed 64-bit numbers into ObisId values through that type's
 * explicit conversion. RegisterInfo records a register's COSEM class, its access mode and whether
 * its bytes are text. MeterValue.ValueToString reads RegisterInfo.IsString to pick ASCII or hex
 * output.
 */
using System;

using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.ComplexTypes;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
	/// <summary>
	/// The fields are public static but not readonly, so assigning one anywhere changes every later
	/// comparison against it.
	/// </summary>
	public static class RegisterIds
	{
		/// <summary>
		/// Callers compare IDs by equality and use them as lookup keys, so two fields with the same
		/// number could not be told apart.
		/// </summary>
		public static ObisId Timestamp = (ObisId) 1101091897345ul;
		public static ObisId StatusWord = (ObisId) 1101122568447ul;
		public static ObisId PowerOnLcdEnabled = (ObisId) 1101091897601ul;
		public static ObisId VendorSpecificInfoEnabled = (ObisId) 1101091897602ul;
		public static ObisId MagnetManipulationCount = (ObisId) 1101091897603ul;
		public static ObisId MagnetManupulationDetectionEnabled = (ObisId) 1101091897604ul;
		public static ObisId MechanicManipulationDetectionEnabled = (ObisId) 1101091897609ul;
		public static ObisId MechanicManipulationCount = (ObisId) 1101091897610ul;
		public static ObisId DeviceClass = (ObisId) 1101091897605ul;
		public static ObisId VendorId = (ObisId) 1101125517569ul;
		/// <summary>
		/// MeterValue.ToString matches this ID and formats the value as a ServerId, so readings
		/// stored under it must hold a 10-byte array.
		/// </summary>
		public static ObisId DeviceId = (ObisId) 1101122306303ul;
		/// <summary>
		/// The Opt1 and Opt2 fields are separate IDs, not aliases: code that matches
		/// FirmwareVersion does not match them.
		/// </summary>
		public static ObisId FirmwareVersion = (ObisId) 1099511758848ul;
		public static ObisId FirmwareVersionOpt1 = (ObisId) 1099511758849ul;
		public static ObisId FirmwareVersionOpt2 = (ObisId) 1099511758850ul;
		public static ObisId HardwareVersion = (ObisId) 1101125517572ul;
		public static ObisId HardwareVersionOpt1 = (ObisId) 1101125517828ul;
		public static ObisId PublicKeySignature = (ObisId) 1101091897346ul;
		public static ObisId MeterCertificate = (ObisId) 1101091897347ul;
		public static ObisId MeterPrivateKeyAndCertificate = (ObisId) 1101091897348ul;
		public static ObisId SymmetricKey = (ObisId) 1101091897349ul;
		public static ObisId SymmetricInitialKey = (ObisId) 1101091897350ul;
		public static ObisId FirmwareChecksum = (ObisId) 1101128139265ul;
		public static ObisId FirmwareChecksum2 = (ObisId) 1101128139267ul;
		public static ObisId FirmwareChecksumOpt1 = (ObisId) 1101128139266ul;
		public static ObisId ResetCryptoParams = (ObisId) 1101091897351ul;
		public static ObisId SmartMeterGatewayCertificate = (ObisId) 1101091897352ul;

		public static ObisId ActiveEnergyPlus = (ObisId) 1099528929535ul;
		public static ObisId ActiveEnergyPlusT1 = (ObisId) 1099528929791ul;
		public static ObisId ActiveEnergyPlusT2 = (ObisId) 1099528930047ul;
		/// <summary>
		/// The Signed and SignedRlm registers have IDs of their own, apart from the plain
		/// ActiveEnergyPlus and ActiveEnergyMinus fields.
		/// </summary>
		public static ObisId ActiveEnergyPlusSigned = (ObisId) 282574505640191ul;
		public static ObisId ActiveEnergyPlusSignedRlm = (ObisId) 564049482350847ul;
		public static ObisId ActiveEnergyMinus = (ObisId) 1099545706751ul;
		public static ObisId ActiveEnergyMinusT1 = (ObisId) 1099545707007ul;
		public static ObisId ActiveEnergyMinusT2 = (ObisId) 1099545707263ul;
		public static ObisId ActiveEnergyMinusSigned = (ObisId) 282574522417407ul;
		public static ObisId ActiveEnergyMinusSignedRlm = (ObisId) 564049499128063ul;

		public static ObisId VoltageL1 = (ObisId) 1100048957695ul;
		public static ObisId VoltageL2 = (ObisId) 1100384502015ul;
		public static ObisId VoltageL3 = (ObisId) 1100720046335ul;
		public static ObisId CurrentActivePower = (ObisId) 1099780522239ul;

		public static ObisId PinCodeEnabled = (ObisId) 1101091897606ul;
		public static ObisId PinCode = (ObisId) 1101091897607ul;
		public static ObisId UseLastProtectionState = (ObisId) 1101091897614ul;

		public static ObisId HistoricDataOnLcdEnabled = (ObisId) 1101091897608ul;

		public static ObisId HistoricConsumptionDay = (ObisId) 1099528929376ul;
		public static ObisId HistoricConsumptionWeek = (ObisId) 1099528929377ul;
		public static ObisId HistoricConsumptionMonth = (ObisId) 1099528929378ul;
		public static ObisId HistoricConsumptionYear = (ObisId) 1099528929379ul;
		public static ObisId HistoricConsumptionUser = (ObisId) 1099528929380ul;

		public static ObisId HistoricExportDay = (ObisId) 1099545706592ul;
		public static ObisId HistoricExportWeek = (ObisId) 1099545706593ul;
		public static ObisId HistoricExportMonth = (ObisId) 1099545706594ul;
		public static ObisId HistoricExportYear = (ObisId) 1099545706595ul;
		public static ObisId HistoricExportUser = (ObisId) 1099545706596ul;

		public static ObisId TlsMaxfragmentSize = (ObisId) 1101091897353ul;

		public static ObisId CurrentActivePowerL1 = (ObisId) 1100116066559ul;
		public static ObisId CurrentActivePowerL2 = (ObisId) 1100451610879ul;
		public static ObisId CurrentActivePowerL3 = (ObisId) 1100787155199ul;

		public static ObisId CurrentL1 = (ObisId) 1100032180479ul;
		public static ObisId CurrentL2 = (ObisId) 1100367724799ul;
		public static ObisId CurrentL3 = (ObisId) 1100703269119ul;

		public static ObisId Frequency = (ObisId) 1099746967807ul;

		public static ObisId PhaseAngleU2U1 = (ObisId) 1100871041535ul;
		public static ObisId PhaseAngleU3U1 = (ObisId) 1100871041791ul;
		public static ObisId PhaseAngleI1U1 = (ObisId) 1100871042303ul;
		public static ObisId PhaseAngleI2U2 = (ObisId) 1100871045119ul;
		public static ObisId PhaseAngleI3U3 = (ObisId) 1100871047935ul;

		public static ObisId ReactiveEnergyR1 = (ObisId) 1099596038399ul;
		public static ObisId ReactiveEnergyR2 = (ObisId) 1099612815615ul;
		public static ObisId ReactiveEnergyR3 = (ObisId) 1099629592831ul;
		public static ObisId ReactiveEnergyR4 = (ObisId) 1099646370047ul;

		public static ObisId ReactivePowerQ1 = (ObisId) 1099595972863ul;
		public static ObisId ReactivePowerQ2 = (ObisId) 1099612750079ul;
		public static ObisId ReactivePowerQ3 = (ObisId) 1099629527295ul;
		public static ObisId ReactivePowerQ4 = (ObisId) 1099646304511ul;

		public static ObisId TotalPowerFactor = (ObisId) 1099730190591ul;
		public static ObisId PowerFactorL1 = (ObisId) 1100065734911ul;
		public static ObisId PowerFactorL2 = (ObisId) 1100401279231ul;
		public static ObisId PowerFactorL3 = (ObisId) 1100736823551ul;

		public static ObisId RlmLedActiveReactive = (ObisId) 1101091897611ul;
		public static ObisId SetTariff = (ObisId) 1101091897612ul;
		public static ObisId SetTariffConfiguration = (ObisId) 1101091897613ul;

		public static ObisId BaudrateOptionEnabled = (ObisId) 1105423502335ul;
		public static ObisId ResetDevice = (ObisId) 1105423502591ul;
		public static ObisId GridOptionEnabled = (ObisId) 1105423501823ul;
		public static ObisId Baudrate = (ObisId) 1105423502847ul;
		public static ObisId ImpulseConstant = (ObisId) 1099511824639ul;
		public static ObisId DisplayPowerForOneHourAfterPowerUp = (ObisId) 1105423501567ul;
		public static ObisId DisplayPowerForOneHourAfterPowerUpEnabled = (ObisId) 1105423502079ul;
		public static ObisId TariffOptionEnabled = (ObisId) 1105423500799ul;

		public static ObisId ErrorStatusWord = (ObisId) 1101145374975ul;

		public static ObisId InfoInterfaceMode = (ObisId) 1105423538943ul;
		public static ObisId InfoInterfaceBaudrate = (ObisId) 1105423539199ul;
		public static ObisId InfoInterfaceListConfiguration = (ObisId) 1105423539455ul;
		public static ObisId DeviceIdSwitch = (ObisId) 1105423539711ul;

		public static ObisId MeterType = (ObisId) 1105423501055ul;
		public static ObisId DecimalPlaceEnabled = (ObisId) 1105423504127ul;
		public static ObisId KeyS2Mode = (ObisId) 1105423503359ul;
		public static ObisId CommunicationDelayMeasurement = (ObisId) 1105423504383ul;
	}

	/// <summary>
	/// Per-register handling description, read through BaseMeterDevice.SupportedRegisters keyed by
	/// register ID.
	/// </summary>
	public class RegisterInfo
	{
		/// <summary>
		/// Defaults to read-only, non-text access; callers change Access or IsString afterwards
		/// through the setters.
		/// </summary>
		public RegisterInfo(CosemClassId cosemClass)
		{
			this.CosemClass = cosemClass;
			this.Access = RegisterAccess.Read;
			this.IsString = false;
		}

		public CosemClassId CosemClass { get; set; }

		public RegisterAccess Access { get; set; }

		/// <summary>
		/// When true, byte values are decoded as ASCII for display; when false they are shown as
		/// hex pairs.
		/// </summary>
		public Boolean IsString { get; set; }
	}
}
