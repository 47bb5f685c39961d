/*
 * Integration tests for Communication against an in-process simulated meter bus. LmnTestBase
 * starts a MeterBus with one SimulatedMeter holding a few registers and subscribes to the
 * Communication events. It also offers helpers that start the EthMod connection and wait for
 * discovery and for an SML connection. The tests then read and write registers through
 * BaseMeterDevice and the parameter helpers, or switch the meter's answering off to watch it drop
 * out and come back. Every wait is bounded by Wait, so a lost event fails the test instead of
 * hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using BaseMeterStandIn;
using SOLSALIA.Common.Units;
using SOLSALIA.Metering.LMN.BaseMeter;
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.ComplexTypes;
using Xunit;

namespace Tests.LmnBaseMeter
{
    /// <summary>
    /// A Communication on an EthMod connection to the base-meter stand-in with one meter.
    /// </summary>
    public abstract class LmnTestBase : IAsyncLifetime
    {
        /// <summary>
        /// Upper bound for each awaited event or call.
        /// </summary>
        protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        protected readonly MeterBus Bus = new MeterBus();
        protected static readonly byte[] MeterKey = Convert.FromHexString("000102030405060708090A0B0C0D0E0F");
        protected readonly SimulatedMeter Meter = new SimulatedMeter("1DRX0012345678", MeterKey);
        protected readonly Communication Communication = new Communication(null);
        /// <summary>
        /// Completed by the first DeviceDiscovered. TrySetResult ignores later discoveries instead
        /// of throwing.
        /// </summary>
        private readonly TaskCompletionSource<BaseMeterDevice> discovered = new TaskCompletionSource<BaseMeterDevice>();
        protected readonly TaskCompletionSource<BaseMeterDevice> Disappeared = new TaskCompletionSource<BaseMeterDevice>();
        /// <summary>
        /// A concurrent queue is used because status events may arrive on threads other than the
        /// test's.
        /// </summary>
        protected readonly ConcurrentQueue<LocalMeterNetworkStatus> Statuses = new ConcurrentQueue<LocalMeterNetworkStatus>();

        protected LmnTestBase()
        {
            // 123456 with scaler -1 reads back as 12345.6 WattHour.
            Meter.Registers[RegisterIds.ActiveEnergyPlus] = 123456UL;
            Meter.ScalerUnits[RegisterIds.ActiveEnergyPlus] = new CosemScalerUnit(-1, Unit.WattHour);
            Meter.Registers[RegisterIds.CurrentActivePower] = -1500L;
            Meter.ScalerUnits[RegisterIds.CurrentActivePower] = new CosemScalerUnit(0, Unit.Watt);
            Meter.Registers[RegisterIds.ImpulseConstant] = 0UL;
            Meter.Registers[RegisterIds.GridOptionEnabled] = false;
            Meter.Registers[RegisterIds.SetTariffConfiguration] = 0UL;
            Meter.Registers[RegisterIds.FirmwareVersion] = System.Text.Encoding.ASCII.GetBytes("1.02");
            // The registers are filled and the meter added before the bus starts, so the first
            // discovery already sees them.
            Bus.Meters.Add(Meter);
            Bus.Start();
            // The handlers are attached in the constructor, before Start, so the first discovery
            // cannot be missed.
            Communication.DeviceDiscovered += d => discovered.TrySetResult(d);
            Communication.DeviceDisappeared += d => Disappeared.TrySetResult(d);
            Communication.StatusChanged += s => Statuses.Enqueue(s);
        }

        public Task InitializeAsync()
        {
            return Task.CompletedTask;
        }

        public async Task DisposeAsync()
        {
            // Communication is stopped before the bus it talks to is disposed.
            await Communication.Stop().WaitAsync(Wait);
            Bus.Dispose();
        }

        protected async Task<BaseMeterDevice> Start()
        {
            await Communication.StartEthMod("127.0.0.1", (ushort)Bus.Port);
            // StartEthMod returns once the connection is set up. Discovery is reported separately
            // through the event.
            return await discovered.Task.WaitAsync(Wait);
        }

        protected async Task<BaseMeterDevice> StartAndConnect()
        {
            var device = await Start();
            // ConnectSmlAsync reports failure as false rather than by throwing.
            Assert.True(await device.ConnectSmlAsync().WaitAsync(Wait));
            return device;
        }
    }

    public class CommunicationTests : LmnTestBase
    {
        [Fact]
        public async Task DiscoversConnectsReadsAndWrites()
        {
            var device = await StartAndConnect();
            Assert.Equal("1DRX0012345678", device.Ident);
            Assert.Equal(0x10, device.Address);
            Assert.True(device.Online);
            Assert.Contains(LocalMeterNetworkStatus.DiscoverNewDevices, Statuses);

            Assert.Equal("12345.6 WattHour", (await device.ReadRegisterAsync(RegisterIds.ActiveEnergyPlus)).ToString());
            // ReadRegisters is synchronous, so it is moved off the test thread with Task.Run.
            var values = await Task.Run(() => device.ReadRegisters(new[] { RegisterIds.ActiveEnergyPlus, RegisterIds.CurrentActivePower, RegisterIds.FirmwareVersion }));
            Assert.Equal(new[] { "12345.6 WattHour", "-1500 Watt", "1.02 (31-2E-30-32)" }, values.Select(v => v.ToString()));

            // The byte that is written reads back widened to ulong.
            Assert.Equal(ResultCode.Ok, await device.WriteRegisterAsync(RegisterIds.ImpulseConstant, (byte)2));
            Assert.Equal(2UL, (await device.ReadRegisterAsync(RegisterIds.ImpulseConstant)).GetAsULong());

            var production = new ProductionParameters(device);
            await production.SetImpulseConstant(ImpulseConstant.PulseConst_5000);
            Assert.Equal(ImpulseConstant.PulseConst_5000, await production.GetImpulseConstant());
            await production.SetGridOption(true);
            Assert.True(await production.GetGridOption());
            var tariff = new TariffControl(device);
            await tariff.SetTariffConfiguration(TariffConfiguration.Import);
            Assert.Equal(TariffConfiguration.Import, await tariff.GetTariffConfiguration());

            // Unknown objects come back as an UnknownObject result rather than an exception, for
            // reads and writes alike.
            Assert.Equal(ResultCode.UnknownObject, (await device.ReadRegisterAsync(RegisterIds.VoltageL1)).ResultCode);
            Assert.Equal(ResultCode.UnknownObject, await device.WriteRegisterAsync(RegisterIds.PinCodeEnabled, true));
        }

        [Fact]
        public async Task MeterThatStopsAnsweringDisappears()
        {
            // A short discovery period lets the missing meter be noticed well within Wait. It is
            // set before Start so it applies from the first round.
            Communication.DiscoveryPeriode = TimeSpan.FromSeconds(1);
            var device = await StartAndConnect();
            Meter.Answering = false;

            Assert.Same(device, await Disappeared.Task.WaitAsync(Wait));
            Assert.False(device.Online);

            // A fresh completion source is needed because discovered has already completed.
            var again = new TaskCompletionSource<BaseMeterDevice>();
            Communication.DeviceDiscovered += d => again.TrySetResult(d);
            Meter.Answering = true;
            var returned = await again.Task.WaitAsync(Wait);
            // The returning meter is matched by ident and address; it need not be the same object.
            Assert.Equal((device.Ident, device.Address), (returned.Ident, returned.Address));

            await Communication.Stop().WaitAsync(Wait);
            // The statuses gathered over the whole run must include the phase that looks for
            // disconnected devices.
            Assert.Contains(LocalMeterNetworkStatus.DiscoverDisconnectedDevices, Statuses);
        }
    }
}
