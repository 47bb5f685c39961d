// Stand-in for an EthMod R4 modem with base meters on its RS-485 bus (devices, not shipped): a TCP server on
// 127.0.0.1 whose byte stream is the bus; every HDLC frame from the master reaches every simulated meter.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using SOLSALIA.Metering.LMN.HDLC;

namespace BaseMeterStandIn
{
    public class MeterBus : IDisposable
    {
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1);
        private TcpListener listener;
        private NetworkStream bus;

        public List<SimulatedMeter> Meters { get; } = new List<SimulatedMeter>();

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public int Start(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _ = AcceptLoop();
            return Port;
        }

        public void Dispose()
        {
            stop.Cancel();
            listener?.Stop();
            bus?.Dispose();
        }

        /// <summary>Puts a meter's frame on the bus.</summary>
        public async Task Send(HdlcFrame frame)
        {
            var data = frame.ToBytes();
            await writeLock.WaitAsync();
            try
            {
                await bus.WriteAsync(data, 0, data.Length);
            }
            catch (Exception)
            {
                // the master has gone
            }
            finally
            {
                writeLock.Release();
            }
        }

        private async Task AcceptLoop()
        {
            while (!stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync(stop.Token);
                }
                catch (Exception)
                {
                    return;
                }

                // a new master: the meters forget the addresses of the last one
                bus?.Dispose();
                bus = client.GetStream();
                Meters.ForEach(m => m.Reset());
                _ = Serve(bus);
            }
        }

        private async Task Serve(NetworkStream stream)
        {
            var reader = new HdlcFrameReader(stream.ReadAsync);
            try
            {
                while (true)
                {
                    var frame = await reader.ReadFrameAsync(stop.Token);
                    foreach (var meter in Meters.ToArray())
                    {
                        try
                        {
                            await meter.Receive(frame, this);
                        }
                        catch (Exception)
                        {
                            // a request that the meter cannot answer
                        }
                    }
                }
            }
            catch (Exception)
            {
                // connection closed or stand-in stopped
            }
        }
    }
}
