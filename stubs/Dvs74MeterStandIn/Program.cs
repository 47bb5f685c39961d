// Runs the DVS74 meter stand-in: dotnet run --project stubs/Dvs74MeterStandIn -- [port] [password]
// (without a password every P1 is accepted)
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
                for (int i = 0; i < 96; i++)
                {
                    meter.ProfileValues.Add(new[] { 0.1m * (i % 10), 0.05m });
                }

                meter.Password = args.Length > 1 ? args[1] : null;
                var port = meter.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
                Console.WriteLine("DVS74 meter stand-in on 127.0.0.1:{0}; Ctrl+C ends it.", port);
                var ended = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; ended.Set(); };
                ended.Wait();
            }
        }
    }
}
