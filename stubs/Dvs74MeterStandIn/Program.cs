// Runs the DVS74 meter stand-in: dotnet run --project stubs/Dvs74MeterStandIn -- [port]
using System;
using System.Threading;

namespace Dvs74MeterStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var meter = new Dvs74Meter())
            {
                meter.Registers["01-00:01.08.00.FF"] = "000123.456*kWh";
                meter.Registers["01-00:00.09.01.FF"] = "120000";
                meter.Registers["01-00:00.09.02.FF"] = "240115";
                for (int i = 0; i < 96; i++)
                {
                    meter.ProfileValues.Add(new[] { 0.1m * (i % 10), 0.05m });
                }

                var port = meter.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
                Console.WriteLine("DVS74 meter stand-in on 127.0.0.1:{0}; Ctrl+C ends it.", port);
                var ended = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; ended.Set(); };
                ended.Wait();
            }
        }
    }
}
