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
    public class CommunicationTests : IAsyncLifetime
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        protected readonly MeterBus Bus = new MeterBus();
        protected readonly SimulatedMeter Meter = new SimulatedMeter("1DRX0012345678");
        protected readonly Communication Communication = new Communication(null);
        private readonly TaskCompletionSource<BaseMeterDevice> discovered = new TaskCompletionSource<BaseMeterDevice>();
        private readonly TaskCompletionSource<BaseMeterDevice> disappeared = new TaskCompletionSource<BaseMeterDevice>();
        private readonly ConcurrentQueue<LocalMeterNetworkStatus> statuses = new ConcurrentQueue<LocalMeterNetworkStatus>();

        public CommunicationTests()
        {
            Meter.Registers[RegisterIds.ActiveEnergyPlus] = 123456UL;
            Meter.ScalerUnits[RegisterIds.ActiveEnergyPlus] = new CosemScalerUnit(-1, Unit.WattHour);
            Meter.Registers[RegisterIds.CurrentActivePower] = -1500L;
            Meter.ScalerUnits[RegisterIds.CurrentActivePower] = new CosemScalerUnit(0, Unit.Watt);
            Meter.Registers[RegisterIds.ImpulseConstant] = 0UL;
            Meter.Registers[RegisterIds.GridOptionEnabled] = false;
            Meter.Registers[RegisterIds.SetTariffConfiguration] = 0UL;
            Meter.Registers[RegisterIds.FirmwareVersion] = System.Text.Encoding.ASCII.GetBytes("1.02");
            Bus.Meters.Add(Meter);
            Bus.Start();
            Communication.DeviceDiscovered += d => discovered.TrySetResult(d);
            Communication.DeviceDisappeared += d => disappeared.TrySetResult(d);
            Communication.StatusChanged += s => statuses.Enqueue(s);
        }

        public Task InitializeAsync()
        {
            return Task.CompletedTask;
        }

        public async Task DisposeAsync()
        {
            await Communication.Stop().WaitAsync(Wait);
            Bus.Dispose();
        }

        protected async Task<BaseMeterDevice> StartAndConnect()
        {
            Communication.DiscoveryPeriode = TimeSpan.FromSeconds(1);
            await Communication.StartEthMod("127.0.0.1", (ushort)Bus.Port);
            var device = await discovered.Task.WaitAsync(Wait);
            Assert.True(await device.ConnectSmlAsync().WaitAsync(Wait));
            return device;
        }

        [Fact]
        public async Task DiscoversConnectsReadsAndWrites()
        {
            var device = await StartAndConnect();
            Assert.Equal("1DRX0012345678", device.Ident);
            Assert.Equal(0x10, device.Address);
            Assert.True(device.Online);
            Assert.Contains(LocalMeterNetworkStatus.DiscoverNewDevices, statuses);

            Assert.Equal("12345.6 WattHour", (await device.ReadRegisterAsync(RegisterIds.ActiveEnergyPlus)).ToString());
            var values = await Task.Run(() => device.ReadRegisters(new[] { RegisterIds.ActiveEnergyPlus, RegisterIds.CurrentActivePower, RegisterIds.FirmwareVersion }));
            Assert.Equal(new[] { "12345.6 WattHour", "-1500 Watt", "1.02 (31-2E-30-32)" }, values.Select(v => v.ToString()));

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

            Assert.Equal(ResultCode.UnknownObject, (await device.ReadRegisterAsync(RegisterIds.VoltageL1)).ResultCode);
            Assert.Equal(ResultCode.UnknownObject, await device.WriteRegisterAsync(RegisterIds.PinCodeEnabled, true));
        }

        [Fact]
        public async Task MeterThatStopsAnsweringDisappears()
        {
            var device = await StartAndConnect();
            Meter.Answering = false;

            Assert.Same(device, await disappeared.Task.WaitAsync(Wait));
            Assert.False(device.Online);

            await Communication.Stop().WaitAsync(Wait);
            Assert.Contains(LocalMeterNetworkStatus.DiscoverDisconnectedDevices, statuses);
        }
    }
}
