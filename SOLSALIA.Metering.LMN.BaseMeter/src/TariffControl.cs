/*
 * Reads and writes the meter's tariff configuration and tariff signal, and caches the last values
 * read so the properties can answer without device traffic. RefreshState, or the two getters, must
 * run before the properties mean anything, because until then the cache holds default values. With
 * auto update on, a one-shot timer rewrites the signal last passed to SetLmnTariffSignal every 30
 * seconds and re-arms itself after each run. SetLmnTariffSignal restarts that countdown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SOLSALIA.Metering.LMN.BaseMeter.Utils;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
	public class TariffControl
	{
		private const int UpdateInterval = 30_000;

		private readonly BaseMeterDevice device;
		/// <summary>
		/// Null means auto update is off. OnUpdateTimer also sets it to null when the device is
		/// missing or disconnected, which makes AutoUpdateTariffState return false.
		/// </summary>
		private Timer timer;
		private TariffConfiguration lastTariffConfiguration;
		/// <summary>
		/// The signal the timer keeps rewriting. SetLmnTariffSignal stores it before its own write,
		/// so it is updated even when that write fails.
		/// </summary>
		private bool tariffSignalToKeep = false;
		/// <summary>
		/// Updated only by GetLmnTariffSignal, not by SetLmnTariffSignal.
		/// </summary>
		private bool lastTariffSignalState = false;

		public TariffControl(BaseMeterDevice device)
		{
			this.device = device;
		}

		public bool AutoUpdateTariffState
		{
			get
			{ 
				return timer != null; 
			}
			set
			{
				if (value)
				{
					if (timer == null)
					{
						timer = new Timer(OnUpdateTimer);
						// Due after UpdateInterval milliseconds with no period, so it fires once;
						// the callback re-arms it.
						timer.Change(UpdateInterval, Timeout.Infinite);
					}
				}
				else
				{
					if (timer != null)
					{
						timer.Change(Timeout.Infinite, Timeout.Infinite);
						timer = null;
					}
				}
			}
		}

		public async Task RefreshState()
		{
			await GetTariffConfiguration();
			await GetLmnTariffSignal();
		}

		public TariffConfig TariffConfig
		{
			get
			{
				if (lastTariffConfiguration.HasFlag(TariffConfiguration.Import) && lastTariffConfiguration.HasFlag(TariffConfiguration.Export))
					return TariffConfig.ImportAndExport;

				if (lastTariffConfiguration.HasFlag(TariffConfiguration.Import))
					return TariffConfig.Import;

				if (lastTariffConfiguration.HasFlag(TariffConfiguration.Export))
					return TariffConfig.Export;

				return TariffConfig.NotActive;
			}
		}

		public int ActiveTariff
		{
			get 
			{
				// Example: with OnActivationUseT1 set, a true signal gives tariff 1 and a false
				// signal gives 2. Without the flag the mapping is reversed.
				if (lastTariffConfiguration.HasFlag(TariffConfiguration.OnActivationUseT1))
				{
					if (lastTariffSignalState == true)
						return 1;
					else
						return 2;
				}
				else
				{
					if (lastTariffSignalState == true)
						return 2;
					else
						return 1;
				}
			}
		}

		public bool TariffSignal
		{
			get { return lastTariffSignalState; }
		}

		public bool HasTariffFunction
		{
			get { return lastTariffConfiguration.HasFlag(TariffConfiguration.Import) || lastTariffConfiguration.HasFlag(TariffConfiguration.Export); }
		}

		public TariffConfiguration TariffConfiguration
		{
			get { return lastTariffConfiguration; }
		}

		public async Task<TariffConfiguration> GetTariffConfiguration()
		{
			MeterValue currentConfig = await device.ReadRegisterAsync(RegisterIds.SetTariffConfiguration);
			if (currentConfig.ResultCode != ResultCode.Ok)
				throw new RequestFailedException(currentConfig);

			lastTariffConfiguration = (TariffConfiguration)(byte)currentConfig.GetAsULong().Value;
			return lastTariffConfiguration;
		}

		public async Task SetTariffConfiguration(TariffConfiguration config)
		{
			ResultCode result = await device.WriteRegisterAsync(RegisterIds.SetTariffConfiguration, (byte)config);
			if (result != ResultCode.Ok)
				 throw new RequestFailedException(RegisterIds.SetTariffConfiguration, result);

		}

		public async Task<bool> GetLmnTariffSignal()
		{
			MeterValue result = await device.ReadRegisterAsync(RegisterIds.SetTariff);
			if (result.ResultCode != ResultCode.Ok)
				throw new RequestFailedException(result);

			lastTariffSignalState = result.GetAsBool() ?? false;
			return lastTariffSignalState;
		}

		public async Task SetLmnTariffSignal(bool value)
		{
			tariffSignalToKeep = value;

			ResultCode result = await device.WriteRegisterAsync(RegisterIds.SetTariff, value);
			if (result != ResultCode.Ok)
				throw new RequestFailedException(RegisterIds.SetTariff, result);

			// Moves the next automatic rewrite a full interval away from this write. Does nothing
			// while auto update is off.
			timer?.Change(UpdateInterval, Timeout.Infinite);
		}

		void OnUpdateTimer(object state)
		{
			if (device == null)
			{
				this.timer = null;
				return;
			}

			if (!device.Connected)
			{
				timer = null;
				return;
			}

			// Waits synchronously on the timer thread for the write and ignores the returned code
			// before re-arming.
			_ = device.WriteRegisterAsync(RegisterIds.SetTariff, tariffSignalToKeep == true).Result;

			timer?.Change(UpdateInterval, Timeout.Infinite);
		}
	}
}
