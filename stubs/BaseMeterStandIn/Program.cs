// Runs the base-meter stand-in: dotnet run --project stubs/BaseMeterStandIn -- [port [meter key, 32 hex digits]]
using System;
using System.Threading;
using SOLSALIA.Common.Units;
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.ComplexTypes;

namespace BaseMeterStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var bus = new MeterBus())
            {
                var meter = new SimulatedMeter("1DRX0012345678", args.Length > 1 ? Convert.FromHexString(args[1]) : null);
                meter.Registers[new ObisId(1, 0, 96, 1, 0, 255)] = new byte[] { 0x0A, 0x01, 0x44, 0x52, 0x58, 0x00, 0x00, 0xBC, 0x61, 0x4E };
                meter.Registers[new ObisId(1, 0, 1, 8, 0, 255)] = 123456UL;
                meter.ScalerUnits[new ObisId(1, 0, 1, 8, 0, 255)] = new CosemScalerUnit(-1, Unit.WattHour);
                meter.Registers[new ObisId(1, 0, 16, 7, 0, 255)] = 1500L;
                meter.ScalerUnits[new ObisId(1, 0, 16, 7, 0, 255)] = new CosemScalerUnit(0, Unit.Watt);
                meter.Registers[new ObisId(1, 0, 0x5E, 0x31, 0x01, 0x05)] = new byte[] { 0x81, 0x81, 0xC7, 0x82, 0x60, 0xFF };
                bus.Meters.Add(meter);

                var port = bus.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
                Console.WriteLine("Base-meter stand-in (EthMod R4 with meter {0}) on 127.0.0.1:{1}; Ctrl+C ends it.", meter.Ident, port);
                var ended = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; ended.Set(); };
                ended.Wait();
            }
        }
    }
}
