/*
 * Reads and writes a meter's production settings through the device's register calls, one register
 * per setting, and turns each raw value into a typed result. Every getter awaits ReadRegisterAsync
 * and throws RequestFailedException with the read result when its ResultCode is not Ok, then
 * converts the value. Every setter awaits WriteRegisterAsync and throws with the register id and
 * the returned code on failure. Nothing is cached, so each call goes to the device. The two reset
 * methods and ClearHistoricConsumptionData chain these calls in a fixed order.
 */
using System;
using System.Threading.Tasks;
using SOLSALIA.Metering.LMN.BaseMeter.Utils;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
	public class ProductionParameters
	{
        /// <summary>
        /// Register channel shared by every method; it is assigned once in the constructor and
        /// never replaced.
        /// </summary>
        private readonly BaseMeterDevice device;

        public ProductionParameters(BaseMeterDevice device)
		{
			this.device = device;
		}

		public async Task<MeasurmentMode> GetMeasurementMode()
		{
			MeterValue result = await device.ReadRegisterAsync(VendorSpecificRegisterIds.MeasurementMode);

			if (result.ResultCode != ResultCode.Ok)
				throw new RequestFailedException(result);

			// The value is taken with no null fallback, unlike the counters further down, which
			// substitute 0. The cast to byte keeps only the low eight bits before the enum
			// conversion, so in an unchecked context a raw 0x0102 would read as 0x02.
			return (MeasurmentMode)(byte)result.GetAsULong().Value;
		}

		public async Task SetMeasurementMode(MeasurmentMode value)
		{
			ResultCode result = await device.WriteRegisterAsync(VendorSpecificRegisterIds.MeasurementMode, (byte)value);

			if (result != ResultCode.Ok)
				throw new RequestFailedException(VendorSpecificRegisterIds.MeasurementMode, result);
		}

		public async Task<ImpulseConstant> GetImpulseConstant()
		{
			MeterValue result = await device.ReadRegisterAsync(RegisterIds.ImpulseConstant);

			if (result.ResultCode != ResultCode.Ok)
				throw new RequestFailedException(result);

			return (ImpulseConstant)(int)result.GetAsULong().Value;
		}

		public async Task SetImpulseConstant(ImpulseConstant value)
		{
			// The enum is narrowed to a single byte for the write, while GetImpulseConstant reads
			// the register back through int.
			ResultCode result = await device.WriteRegisterAsync(RegisterIds.ImpulseConstant, (byte)value);

			if (result != ResultCode.Ok)
				throw new RequestFailedException(RegisterIds.ImpulseConstant, result);
		}

		public async Task<bool> GetGridOption()
		{
			MeterValue result = await device.ReadRegisterAsync(RegisterIds.GridOptionEnabled);

			if (result.ResultCode != ResultCode.Ok)
				throw new RequestFailedException(result);

			// An empty boolean result is reported as false; every boolean getter in this class
			// follows the same rule.
			return result.GetAsBool() ?? false;
		}

		public async Task SetGridOption(bool enabled)
		{
			ResultCode result = await device.WriteRegisterAsync(RegisterIds.GridOptionEnabled, enabled);

			if (result != ResultCode.Ok)
				throw new RequestFailedException(RegisterIds.GridOptionEnabled, result);
		}

		public async Task<DratevexMeterTypeConfigFlags> GetMeterType()
		{
			MeterValue result = await device.ReadRegisterAsync(RegisterIds.MeterType);

			if (result.ResultCode != ResultCode.Ok)
				throw new RequestFailedException(result);

			// Only the low byte of the register survives and becomes the flags' Value;
			// SetMeterType writes that same Value back unchanged.
			return new DratevexMeterTypeConfigFlags { Value = (byte)result.GetAsULong().Value };
		}

		public async Task SetMeterType(DratevexMeterTypeConfigFlags meterType)
		{
			ResultCode result = await device.WriteRegisterAsync(RegisterIds.MeterType, meterType.Value);

			if (result != ResultCode.Ok)
				throw new RequestFailedException(RegisterIds.MeterType, result);
		}

		/// <summary>
		/// Zeroes the day register first and the user register second. If the first write fails,
		/// the exception ends the method before the second write is sent, so both registers are
		/// cleared only when both writes return Ok.
		/// </summary>
		public async Task ClearHistoricConsumptionData()
		{
			ResultCode result = await device.WriteRegisterAsync(RegisterIds.HistoricConsumptionDay, 0);

			if (result != ResultCode.Ok)
				throw new RequestFailedException(RegisterIds.HistoricConsumptionDay, result);

			result = await device.WriteRegisterAsync(RegisterIds.HistoricConsumptionUser, 0);

			if (result != ResultCode.Ok)
				throw new RequestFailedException(RegisterIds.HistoricConsumptionUser, result);
		}

		public async Task SetKeyS2(bool value)
		{
			ResultCode result = await device.WriteRegisterAsync(RegisterIds.KeyS2Mode, value);

			if (result != ResultCode.Ok)
				throw new RequestFailedException(RegisterIds.KeyS2Mode, result);
		}

		public async Task<bool> GetKeyS2()
		{
			MeterValue result = await device.ReadRegisterAsync(RegisterIds.KeyS2Mode);
			if (result.ResultCode != ResultCode.Ok)
				throw new RequestFailedException(result);

			return result.GetAsBool() ?? false;
		}

		public async Task SetBaudrateOptionEnabled(bool value)
		{
			ResultCode result = await device.WriteRegisterAsync(RegisterIds.BaudrateOptionEnabled, value);

			if (result != ResultCode.Ok)
				throw new RequestFailedException(RegisterIds.BaudrateOptionEnabled, result);
		}

		public async Task<bool> GetBaudrateOptionEnabled()
		{
			MeterValue result = await device.ReadRegisterAsync(RegisterIds.BaudrateOptionEnabled);
			if (result.ResultCode != ResultCode.Ok)
				throw new RequestFailedException(result);

			return result.GetAsBool() ?? false;
		}

		public async Task<bool> GetMechanicManipulationDetectionEnabled()
		{
			MeterValue result = await device.ReadRegisterAsync(RegisterIds.MechanicManipulationDetectionEnabled);
			if (result.ResultCode != ResultCode.Ok)
				throw new RequestFailedException(result);

			return result.GetAsBool() ?? false;
		}

		public async Task SetMechanicManipulationDetectionEnabled(bool value)
		{
			ResultCode result = await device.WriteRegisterAsync(RegisterIds.MechanicManipulationDetectionEnabled, value);
			if (result != ResultCode.Ok)
				throw new RequestFailedException(RegisterIds.MechanicManipulationDetectionEnabled, result);
		}

		/// <summary>
		/// Clears mechanical detection by switching it off and then on again, but only when it was
		/// on beforehand; detection that was off stays off. For example, if the read gives true,
		/// the writes are false and then true. If the re-enabling write fails, the exception leaves
		/// detection disabled.
		/// </summary>
		public async Task ResetMechanicManipulationDetection()
		{
			bool currentValue = await GetMechanicManipulationDetectionEnabled();
			await SetMechanicManipulationDetectionEnabled(false);
			if (currentValue)
				await SetMechanicManipulationDetectionEnabled(true);
		}

		public async Task<bool> GetMagneticManipulationDetectionEnabled()
		{
			MeterValue result = await device.ReadRegisterAsync(RegisterIds.MagnetManupulationDetectionEnabled);
			if (result.ResultCode != ResultCode.Ok)
				throw new RequestFailedException(result);

			return result.GetAsBool() ?? false;
		}

		public async Task<int> GetMagneticManipulationCount()
		{
			MeterValue result = await device.ReadRegisterAsync(RegisterIds.MagnetManipulationCount);
			if (result.ResultCode != ResultCode.Ok)
				throw new RequestFailedException(result);

			// A missing value counts as 0, and the ulong is then cast to int.
			return (int)(result.GetAsULong() ?? 0);
		}

		public async Task<int> GetMechanicManipulationCount()
		{
			MeterValue result = await device.ReadRegisterAsync(RegisterIds.MechanicManipulationCount);
			if (result.ResultCode != ResultCode.Ok)
				throw new RequestFailedException(result);

			return (int)(result.GetAsULong() ?? 0);
		}

		public async Task SetMagneticManipulationDetectionEnabled(bool value)
		{
			ResultCode result = await device.WriteRegisterAsync(RegisterIds.MagnetManupulationDetectionEnabled, value);
			if (result != ResultCode.Ok)
				throw new RequestFailedException(RegisterIds.MagnetManupulationDetectionEnabled, result);
		}

		/// <summary>
		/// Runs the same off-then-restore sequence as the mechanical reset, applied to the magnet
		/// detection register.
		/// </summary>
		public async Task ResetMagneticManipulationDetection()
		{
			bool currentValue = await GetMagneticManipulationDetectionEnabled();
			await SetMagneticManipulationDetectionEnabled(false);
			if (currentValue)
				await SetMagneticManipulationDetectionEnabled(true);
		}

	}
}
