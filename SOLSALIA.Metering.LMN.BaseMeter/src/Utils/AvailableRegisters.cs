/*
 * Builds one fixed, process-wide table that describes each register the meter library knows about.
 * Each entry pairs a register identifier, from either RegisterIds or VendorSpecificRegisterIds,
 * with a RegisterCategory and a DeviceClass bit mask. The static constructor fills the table once,
 * on first use of the class. It then stamps every entry with its own position in the array, so an
 * entry's Index and its slot in Registers always agree. Code that filters by category or device
 * mask, or refers to a register by position, reads this single shared array; the table is never
 * rebuilt.
 */
using SOLSALIA.Metering.LMN.BaseMeter;
using System;

namespace SOLSALIA.Metering.LMN.BaseMeter.Utils
{
	/// <summary>
	/// A static class has no instances, so the table below is shared by every caller in the
	/// process. Its contents are fixed by the static constructor and are not reloaded later. Adding
	/// a register to the library means adding a RegisterInfo entry to the array literal below. The
	/// entry's position in that literal also decides the Index it receives.
	/// </summary>
	public static class AvailableRegisters
	{
		/// <summary>
		/// The readonly modifier fixes only the array reference after the static constructor
		/// assigns it. The elements can still be replaced, and their members changed, through this
		/// field. The position of each element is its Index, so reordering, inserting or removing
		/// entries shifts the Index of every entry after the change. For example, inserting a new
		/// register right after Timestamp moves MagnetManipulationCount from Index 2 to Index 3.
		/// </summary>
		public static readonly RegisterInfo[] Registers;

		/// <summary>
		/// The runtime runs this constructor once, before the first access to Registers, and
		/// guarantees that it runs only once even when threads race on that first access. If any
		/// expression in it throws, the runtime wraps the error in a TypeInitializationException.
		/// The class then stays unusable for the rest of the application domain. For that reason,
		/// every identifier and flag named in the literal must resolve without error.
		/// </summary>
		static AvailableRegisters()
		{
			// The entries are not sorted or grouped strictly by category. For example, the
			// DefaultTariffActivationByTerminalBz Parameter entry sits between the
			// CurrentActivePowerL3 and CurrentL1 GridOption entries, so position says nothing
			// about category. Each device mask is built with bitwise OR. The Exclude flags
			// (ExcludeOnBab, ExcludeOnEhz, ExcludeOnBz) share the same value as the positive
			// device-class flags, and several masks spell out the same long Slp and Rlm flag list
			// in full. Nothing here checks for a repeated identifier, so a duplicate would get its
			// own entry and its own Index.
			Registers = new RegisterInfo[]
			{
				new RegisterInfo(
					RegisterIds.StatusWord,
					RegisterCategory.Status,
					DeviceClass.All
				),
				new RegisterInfo(
					RegisterIds.Timestamp,
					RegisterCategory.Status,
					DeviceClass.All
				),
				new RegisterInfo(
					RegisterIds.MagnetManipulationCount,
					RegisterCategory.Status,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.RlmThreePhaseSocket | DeviceClass.RlmAcSocket | DeviceClass.RlmThreePhaseGridOptionSocket | DeviceClass.RlmAcGridOptionSocket | DeviceClass.RlmThreePhaseThreePointFixed | DeviceClass.RlmAcThreePointFixed | DeviceClass.RlmThreePhaseGridOptionThreePointFixed | DeviceClass.RlmAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.MechanicManipulationCount,
					RegisterCategory.Status,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.RlmThreePhaseSocket | DeviceClass.RlmAcSocket | DeviceClass.RlmThreePhaseGridOptionSocket | DeviceClass.RlmAcGridOptionSocket | DeviceClass.RlmThreePhaseThreePointFixed | DeviceClass.RlmAcThreePointFixed | DeviceClass.RlmThreePhaseGridOptionThreePointFixed | DeviceClass.RlmAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.ErrorStatusWord,
					RegisterCategory.Status,
					DeviceClass.DRATEVEX | DeviceClass.ExcludeOnBab | DeviceClass.ExcludeOnEhz
				),
				new RegisterInfo(
					RegisterIds.DeviceClass,
					RegisterCategory.DeviceInfo,
					DeviceClass.All
				),
				new RegisterInfo(
					RegisterIds.DeviceId,
					RegisterCategory.DeviceInfo,
					DeviceClass.All
				),
				new RegisterInfo(
					RegisterIds.VendorId,
					RegisterCategory.DeviceInfo,
					DeviceClass.All
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.ManufacturerSerialNumber,
					RegisterCategory.DeviceInfo,
					DeviceClass.DRATEVEX
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.ManufacturerSerialNumberPlugin,
					RegisterCategory.DeviceInfo,
					DeviceClass.DratevexBab
				),
				new RegisterInfo(
					RegisterIds.FirmwareVersion,
					RegisterCategory.DeviceInfo,
					DeviceClass.All
				),
				new RegisterInfo(
					RegisterIds.FirmwareVersionOpt1,
					RegisterCategory.DeviceInfo,
					DeviceClass.DRATEVEX
				),
				new RegisterInfo(
					RegisterIds.FirmwareVersionOpt2,
					RegisterCategory.DeviceInfo,
					DeviceClass.DratevexBab | DeviceClass.DratevexEhz
				),
				new RegisterInfo(
					RegisterIds.FirmwareChecksum,
					RegisterCategory.DeviceInfo,
					DeviceClass.All
				),
				new RegisterInfo(
					RegisterIds.FirmwareChecksum2,
					RegisterCategory.DeviceInfo,
					DeviceClass.DratevexBab | DeviceClass.DratevexEhz
				),
				new RegisterInfo(
					RegisterIds.HardwareVersion,
					RegisterCategory.DeviceInfo,
					DeviceClass.All
				),
				new RegisterInfo(
					RegisterIds.PublicKeySignature,
					RegisterCategory.DeviceInfo,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.RlmThreePhaseSocket | DeviceClass.RlmAcSocket | DeviceClass.RlmThreePhaseGridOptionSocket | DeviceClass.RlmAcGridOptionSocket | DeviceClass.RlmThreePhaseThreePointFixed | DeviceClass.RlmAcThreePointFixed | DeviceClass.RlmThreePhaseGridOptionThreePointFixed | DeviceClass.RlmAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
                new RegisterInfo(
                    RegisterIds.MeterCertificate,
                    RegisterCategory.DeviceInfo,
                    DeviceClass.All
                ),
                new RegisterInfo(
                    RegisterIds.SmartMeterGatewayCertificate,
                    RegisterCategory.DeviceInfo,
                    DeviceClass.All
                ),
				new RegisterInfo(
					RegisterIds.ActiveEnergyPlus,
					RegisterCategory.BasicVariant,
					DeviceClass.All
				),
				new RegisterInfo(
					RegisterIds.ActiveEnergyPlusT1,
					RegisterCategory.BasicVariant,
					DeviceClass.Tariff
				),
				new RegisterInfo(
					RegisterIds.ActiveEnergyPlusT2,
					RegisterCategory.BasicVariant,
					DeviceClass.Tariff
				),
				new RegisterInfo(
					RegisterIds.ActiveEnergyMinus,
					RegisterCategory.BasicVariant,
					DeviceClass.All
				),
				new RegisterInfo(
					RegisterIds.ActiveEnergyMinusT1,
					RegisterCategory.BasicVariant,
					DeviceClass.Tariff
				),
				new RegisterInfo(
					RegisterIds.ActiveEnergyMinusT2,
					RegisterCategory.BasicVariant,
					DeviceClass.Tariff
				),
				new RegisterInfo(
					RegisterIds.CurrentActivePower,
					RegisterCategory.BasicVariant,
					DeviceClass.All
				),
				new RegisterInfo(
					RegisterIds.VoltageL1,
					RegisterCategory.BasicVariant,
					DeviceClass.All
				),
				new RegisterInfo(
					RegisterIds.VoltageL2,
					RegisterCategory.BasicVariant,
					DeviceClass.All
				),
				new RegisterInfo(
					RegisterIds.VoltageL3,
					RegisterCategory.BasicVariant,
					DeviceClass.All
				),
				new RegisterInfo(
					RegisterIds.HistoricConsumptionDay,
					RegisterCategory.HistoricConsumption,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.HistoricConsumptionWeek,
					RegisterCategory.HistoricConsumption,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.HistoricConsumptionMonth,
					RegisterCategory.HistoricConsumption,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.HistoricConsumptionYear,
					RegisterCategory.HistoricConsumption,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.HistoricConsumptionUser,
					RegisterCategory.HistoricConsumption,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.HistoricExportDay,
					RegisterCategory.HistoricConsumption,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.DRATEVEX | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.HistoricExportWeek,
					RegisterCategory.HistoricConsumption,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.DRATEVEX | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.HistoricExportMonth,
					RegisterCategory.HistoricConsumption,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.DRATEVEX | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.HistoricExportYear,
					RegisterCategory.HistoricConsumption,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.DRATEVEX | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.HistoricExportUser,
					RegisterCategory.HistoricConsumption,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.DRATEVEX | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.ReactiveEnergyR1,
					RegisterCategory.RlmOption,
					DeviceClass.Rlm
				),
				new RegisterInfo(
					RegisterIds.ReactiveEnergyR2,
					RegisterCategory.RlmOption,
					DeviceClass.Rlm
				),
				new RegisterInfo(
					RegisterIds.ReactiveEnergyR3,
					RegisterCategory.RlmOption,
					DeviceClass.Rlm
				),
				new RegisterInfo(
					RegisterIds.ReactiveEnergyR4,
					RegisterCategory.RlmOption,
					DeviceClass.Rlm
				),
				new RegisterInfo(
					RegisterIds.ReactivePowerQ1,
					RegisterCategory.RlmOption,
					DeviceClass.Rlm
				),
				new RegisterInfo(
					RegisterIds.ReactivePowerQ2,
					RegisterCategory.RlmOption,
					DeviceClass.Rlm
				),
				new RegisterInfo(
					RegisterIds.ReactivePowerQ3,
					RegisterCategory.RlmOption,
					DeviceClass.Rlm
				),
				new RegisterInfo(
					RegisterIds.ReactivePowerQ4,
					RegisterCategory.RlmOption,
					DeviceClass.Rlm
				),
				new RegisterInfo(
					RegisterIds.CurrentActivePowerL1,
					RegisterCategory.GridOption,
					DeviceClass.Grid
				),
				new RegisterInfo(
					RegisterIds.CurrentActivePowerL2,
					RegisterCategory.GridOption,
					DeviceClass.Grid
				),
				new RegisterInfo(
					RegisterIds.CurrentActivePowerL3,
					RegisterCategory.GridOption,
					DeviceClass.Grid
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.DefaultTariffActivationByTerminalBz,
					RegisterCategory.Parameter,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.DRATEVEX | DeviceClass.ExcludeOnBab | DeviceClass.ExcludeOnEhz
				),
				new RegisterInfo(
					RegisterIds.CurrentL1,
					RegisterCategory.GridOption,
					DeviceClass.Grid
				),
				new RegisterInfo(
					RegisterIds.CurrentL2,
					RegisterCategory.GridOption,
					DeviceClass.Grid
				),
				new RegisterInfo(
					RegisterIds.CurrentL3,
					RegisterCategory.GridOption,
					DeviceClass.Grid
				),
				new RegisterInfo(
					RegisterIds.Frequency,
					RegisterCategory.GridOption,
					DeviceClass.Grid
				),
				new RegisterInfo(
					RegisterIds.PhaseAngleI1U1,
					RegisterCategory.GridOption,
					DeviceClass.Grid
				),
				new RegisterInfo(
					RegisterIds.PhaseAngleI2U2,
					RegisterCategory.GridOption,
					DeviceClass.Grid
				),
				new RegisterInfo(
					RegisterIds.PhaseAngleI3U3,
					RegisterCategory.GridOption,
					DeviceClass.Grid
				),
				new RegisterInfo(
					RegisterIds.PhaseAngleU2U1,
					RegisterCategory.GridOption,
					DeviceClass.Grid
				),
				new RegisterInfo(
					RegisterIds.PhaseAngleU3U1,
					RegisterCategory.GridOption,
					DeviceClass.Grid
				),
				new RegisterInfo(
					RegisterIds.TotalPowerFactor,
					RegisterCategory.GridOption,
					DeviceClass.Grid
				),
				new RegisterInfo(
					RegisterIds.PowerFactorL1,
					RegisterCategory.GridOption,
					DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.RlmThreePhaseGridOptionSocket | DeviceClass.RlmAcGridOptionSocket | DeviceClass.RlmThreePhaseGridOptionThreePointFixed | DeviceClass.RlmAcGridOptionThreePointFixed | DeviceClass.DratevexDinRailBab | DeviceClass.ExcludeOnEhz
				),
				new RegisterInfo(
					RegisterIds.PowerFactorL2,
					RegisterCategory.GridOption,
					DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.RlmThreePhaseGridOptionSocket | DeviceClass.RlmAcGridOptionSocket | DeviceClass.RlmThreePhaseGridOptionThreePointFixed | DeviceClass.RlmAcGridOptionThreePointFixed | DeviceClass.DratevexDinRailBab | DeviceClass.ExcludeOnEhz
				),
				new RegisterInfo(
					RegisterIds.PowerFactorL3,
					RegisterCategory.GridOption,
					DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.RlmThreePhaseGridOptionSocket | DeviceClass.RlmAcGridOptionSocket | DeviceClass.RlmThreePhaseGridOptionThreePointFixed | DeviceClass.RlmAcGridOptionThreePointFixed | DeviceClass.DratevexDinRailBab | DeviceClass.ExcludeOnEhz
				),
				new RegisterInfo(
					RegisterIds.HistoricDataOnLcdEnabled,
					RegisterCategory.Parameter,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.PowerOnLcdEnabled,
					RegisterCategory.Parameter,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.RlmThreePhaseSocket | DeviceClass.RlmAcSocket | DeviceClass.RlmThreePhaseGridOptionSocket | DeviceClass.RlmAcGridOptionSocket | DeviceClass.RlmThreePhaseThreePointFixed | DeviceClass.RlmAcThreePointFixed | DeviceClass.RlmThreePhaseGridOptionThreePointFixed | DeviceClass.RlmAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.PinCodeEnabled,
					RegisterCategory.Parameter,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.UseLastProtectionState,
					RegisterCategory.Parameter,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab | DeviceClass.ExcludeOnEhz
				),
				new RegisterInfo(
					RegisterIds.VendorSpecificInfoEnabled,
					RegisterCategory.Parameter,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.RlmThreePhaseSocket | DeviceClass.RlmAcSocket | DeviceClass.RlmThreePhaseGridOptionSocket | DeviceClass.RlmAcGridOptionSocket | DeviceClass.RlmThreePhaseThreePointFixed | DeviceClass.RlmAcThreePointFixed | DeviceClass.RlmThreePhaseGridOptionThreePointFixed | DeviceClass.RlmAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.MagnetManupulationDetectionEnabled,
					RegisterCategory.Parameter,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.RlmThreePhaseSocket | DeviceClass.RlmAcSocket | DeviceClass.RlmThreePhaseGridOptionSocket | DeviceClass.RlmAcGridOptionSocket | DeviceClass.RlmThreePhaseThreePointFixed | DeviceClass.RlmAcThreePointFixed | DeviceClass.RlmThreePhaseGridOptionThreePointFixed | DeviceClass.RlmAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.MechanicManipulationDetectionEnabled,
					RegisterCategory.Parameter,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.RlmThreePhaseSocket | DeviceClass.RlmAcSocket | DeviceClass.RlmThreePhaseGridOptionSocket | DeviceClass.RlmAcGridOptionSocket | DeviceClass.RlmThreePhaseThreePointFixed | DeviceClass.RlmAcThreePointFixed | DeviceClass.RlmThreePhaseGridOptionThreePointFixed | DeviceClass.RlmAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.RlmLedActiveReactive,
					RegisterCategory.Parameter,
					DeviceClass.RlmThreePhaseSocket | DeviceClass.RlmAcSocket | DeviceClass.RlmThreePhaseGridOptionSocket | DeviceClass.RlmAcGridOptionSocket | DeviceClass.RlmThreePhaseThreePointFixed | DeviceClass.RlmAcThreePointFixed | DeviceClass.RlmThreePhaseGridOptionThreePointFixed | DeviceClass.RlmAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.SetTariffConfiguration,
					RegisterCategory.Parameter,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.RlmThreePhaseSocket | DeviceClass.RlmAcSocket | DeviceClass.RlmThreePhaseGridOptionSocket | DeviceClass.RlmAcGridOptionSocket | DeviceClass.RlmThreePhaseThreePointFixed | DeviceClass.RlmAcThreePointFixed | DeviceClass.RlmThreePhaseGridOptionThreePointFixed | DeviceClass.RlmAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.SetTariff,
					RegisterCategory.Parameter,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.RlmThreePhaseSocket | DeviceClass.RlmAcSocket | DeviceClass.RlmThreePhaseGridOptionSocket | DeviceClass.RlmAcGridOptionSocket | DeviceClass.RlmThreePhaseThreePointFixed | DeviceClass.RlmAcThreePointFixed | DeviceClass.RlmThreePhaseGridOptionThreePointFixed | DeviceClass.RlmAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.Baudrate,
					RegisterCategory.Parameter,
					DeviceClass.DRATEVEX | DeviceClass.ExcludeOnBab | DeviceClass.ExcludeOnEhz
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.EnableLmnPush,
					RegisterCategory.Parameter,
					DeviceClass.DRATEVEX | DeviceClass.ExcludeOnBab | DeviceClass.ExcludeOnEhz
				),
				new RegisterInfo(
					RegisterIds.DisplayPowerForOneHourAfterPowerUp,
					RegisterCategory.Parameter,
					DeviceClass.DRATEVEX | DeviceClass.ExcludeOnBab | DeviceClass.ExcludeOnEhz
				),
				new RegisterInfo(
					RegisterIds.DecimalPlaceEnabled,
					RegisterCategory.Parameter,
					DeviceClass.DRATEVEX | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.MeterType,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production | DeviceClass.ExcludeOnBab | DeviceClass.ExcludeOnEhz
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.MeasurementMode,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.ImpulseConstant,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production | DeviceClass.ExcludeOnBab | DeviceClass.ExcludeOnEhz
				),
				new RegisterInfo(
					RegisterIds.GridOptionEnabled,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production
				),
				new RegisterInfo(
					RegisterIds.DisplayPowerForOneHourAfterPowerUpEnabled,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production | DeviceClass.ExcludeOnBab | DeviceClass.ExcludeOnEhz
				),
				new RegisterInfo(
					RegisterIds.BaudrateOptionEnabled,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production | DeviceClass.ExcludeOnBab | DeviceClass.ExcludeOnEhz
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.EnableLmnPushOption,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production | DeviceClass.ExcludeOnBab | DeviceClass.ExcludeOnEhz
				),
				new RegisterInfo(
					RegisterIds.TariffOptionEnabled,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production | DeviceClass.ExcludeOnBab | DeviceClass.ExcludeOnEhz
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.TariffEnabledEhz,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production | DeviceClass.DratevexEhz | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					RegisterIds.SymmetricInitialKey,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production
				),
				new RegisterInfo(
					RegisterIds.KeyS2Mode,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production | DeviceClass.DratevexEhz
				),
				new RegisterInfo(
					RegisterIds.CommunicationDelayMeasurement,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production | DeviceClass.ExcludeOnBab | DeviceClass.ExcludeOnEhz
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.PushDataOnInfoInterface,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.DinRailBabContractId,
					RegisterCategory.DratevexDinRailBab,
					DeviceClass.DratevexDinRailBab
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.DinRailBabSmartCardUid,
					RegisterCategory.DratevexDinRailBab,
					DeviceClass.DratevexDinRailBab
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.DinRailBabTransactionId,
					RegisterCategory.DratevexDinRailBab,
					DeviceClass.DratevexDinRailBab
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.DratevexBabVendorSpecificList3,
					RegisterCategory.Parameter,
					DeviceClass.DratevexBab
				),				
				new RegisterInfo(
					VendorSpecificRegisterIds.DratevexVendorSpecificInfoList,
					RegisterCategory.Parameter,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.RlmThreePhaseSocket | DeviceClass.RlmAcSocket | DeviceClass.RlmThreePhaseGridOptionSocket | DeviceClass.RlmAcGridOptionSocket | DeviceClass.RlmThreePhaseThreePointFixed | DeviceClass.RlmAcThreePointFixed | DeviceClass.RlmThreePhaseGridOptionThreePointFixed | DeviceClass.RlmAcGridOptionThreePointFixed | DeviceClass.ExcludeOnBab
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.EhzEnableBluetoothProduction,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production | DeviceClass.DratevexEhz
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.EhzBluetoothMode,
					RegisterCategory.Parameter,
					DeviceClass.SlpThreePhaseSocket | DeviceClass.SlpAcSocket | DeviceClass.SlpThreePhaseGridOptionSocket | DeviceClass.SlpAcGridOptionSocket | DeviceClass.SlpThreePhaseThreePointFixed | DeviceClass.SlpAcThreePointFixed | DeviceClass.SlpThreePhaseGridOptionThreePointFixed | DeviceClass.SlpAcGridOptionThreePointFixed | DeviceClass.RlmThreePhaseSocket | DeviceClass.RlmAcSocket | DeviceClass.RlmThreePhaseGridOptionSocket | DeviceClass.RlmAcGridOptionSocket | DeviceClass.RlmThreePhaseThreePointFixed | DeviceClass.RlmAcThreePointFixed | DeviceClass.RlmThreePhaseGridOptionThreePointFixed | DeviceClass.RlmAcGridOptionThreePointFixed | DeviceClass.DratevexEhz
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.EhzBluetoothNoComResetIntervalProduction,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production | DeviceClass.DratevexEhz
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.EhzTransparentModeMeterProduction,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production | DeviceClass.DratevexEhz
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.EhzTransparentModeBluetooth,
					RegisterCategory.Parameter,
					DeviceClass.Production | DeviceClass.DratevexEhz
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.EhzDeviceType,
					RegisterCategory.ProductionParameter,
					DeviceClass.Production | DeviceClass.DratevexEhz
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.InfoInterfaceMode,
					RegisterCategory.Parameter,
					DeviceClass.Production | DeviceClass.DratevexBab | DeviceClass.ExcludeOnEhz | DeviceClass.ExcludeOnBz
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.InfoInterfaceBaudrate,
					RegisterCategory.Parameter,
					DeviceClass.Production | DeviceClass.DratevexBab | DeviceClass.ExcludeOnEhz | DeviceClass.ExcludeOnBz
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.InfoInterfaceListConfiguration,
					RegisterCategory.Parameter,
					DeviceClass.Production | DeviceClass.DratevexBab | DeviceClass.ExcludeOnEhz | DeviceClass.ExcludeOnBz
				),
				new RegisterInfo(
					VendorSpecificRegisterIds.DeviceIdSwitch,
					RegisterCategory.Parameter,
					DeviceClass.Production | DeviceClass.DratevexBab | DeviceClass.ExcludeOnEhz | DeviceClass.ExcludeOnBz
				)
			};

			// This pass runs after the whole literal has been assigned, so it sees the final
			// order. It walks from 0 to Registers.Length - 1 and visits each slot exactly once. If
			// the literal were empty, the loop body would not run.
			for (int c = 0; c < Registers.Length; c++)
			{
				// This ties each entry's Index to its array slot. StatusWord, the first entry,
				// gets 0, Timestamp gets 1 and MagnetManipulationCount gets 2. The last entry,
				// DeviceIdSwitch, gets Registers.Length - 1. Because the index is written here and
				// not in the literal, entries can be added or moved without renumbering any by
				// hand.
				Registers[c].Index = c;
			}
		}
	}
}
