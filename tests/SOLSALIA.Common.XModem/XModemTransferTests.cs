/*
 * Tests XModemTransfer.Send over a loopback TCP pair while Receive plays the receiving side.
 * Receive sends 'C' to start, checks each 1K block's number complement and CRC-16, acknowledges or
 * refuses it and ends on EOT. The tests check padding, progress events and the failure cases: no
 * start byte, or repeated refusals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using SOLSALIA.Common.XModem;
using Xunit;

namespace Tests.XModem
{
    public class XModemTransferTests
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port; the listener is stopped after one accept, while
        /// the accepted connection stays open.
        /// </summary>
        private static async Task<(NetworkStream Sender, NetworkStream Receiver)> ConnectedPair()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new TcpClient();
            await client.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            var server = await listener.AcceptTcpClientAsync();
            listener.Stop();
            return (client.GetStream(), server.GetStream());
        }

        private static async Task<byte[]> ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            // ReadExactlyAsync throws if the stream ends early instead of returning a partial
            // buffer.
            await stream.ReadExactlyAsync(buffer, 0, count);
            return buffer;
        }

        // Plays the bootloader: 'C', then checks and acknowledges each block (refusing the first ones), then the EOT.
        private static async Task<List<byte>> Receive(Stream stream, int refusals)
        {
            var received = new List<byte>();
            stream.WriteByte((byte)'C');
            while (true)
            {
                // 0x04 (EOT) ends the transfer and is answered with ACK 0x06; otherwise the start
                // byte must be STX 0x02.
                var start = (await ReadExactly(stream, 1))[0];
                if (start == 0x04)
                {
                    stream.WriteByte(0x06);
                    return received;
                }

                // 1028 bytes = block number + its complement + 1024 data bytes + 2 CRC bytes, high
                // byte first.
                var block = await ReadExactly(stream, 1028);
                Assert.Equal(0x02, start);
                Assert.Equal(0xFF, block[0] ^ block[1]);
                var crc = Crc16.CheckCcitt(block, 2, 1024);
                Assert.Equal(crc >> 8, block[1026]);
                Assert.Equal(crc & 0xFF, block[1027]);
                // Refused blocks get NAK 0x15 and are not stored, so the sender must send the same
                // block again.
                if (refusals-- > 0)
                {
                    stream.WriteByte(0x15);
                    continue;
                }

                received.AddRange(block.Skip(2).Take(1024));
                stream.WriteByte(0x06);
            }
        }

        [Fact]
        public async Task SendsDataInBlocks()
        {
            var (sender, receiver) = await ConnectedPair();
            // 2500 bytes need three 1024-byte blocks (3072 bytes), and the last 572 bytes are
            // filled with 0x1A.
            var data = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
            var transfer = new XModemTransfer();
            var progress = new List<string>();
            // Events other than SendingData are logged as "hello"; block numbers in the progress
            // events start at 0.
            transfer.ProgressHandler += (s, e) => progress.Add(e.Status == FirmwareTransferProgressEventArgs.TransferStatus.SendingData ? $"{e.CurrentBlock}/{e.TotalBlocks}" : "hello");

            var receiving = Receive(receiver, 0);
            Assert.True(await transfer.Send(sender, data, CancellationToken.None));

            var received = await receiving;
            Assert.Equal(3 * 1024, received.Count);
            Assert.Equal(data, received.Take(2500));
            Assert.All(received.Skip(2500), b => Assert.Equal(0x1A, b));
            Assert.Equal(new[] { "hello", "0/3", "1/3", "2/3" }, progress);
            // 0x31C3 is the CRC-16 value asserted for the ASCII digits 1 to 9.
            Assert.Equal(0x31C3, Crc16.CheckCcitt(System.Text.Encoding.ASCII.GetBytes("123456789"), 0, 9));
        }

        [Fact]
        public async Task FailsWithoutHelloOrAfterFiveRefusals()
        {
            var (sender, _) = await ConnectedPair();
            // Nothing answers on this connection, so no 'C' arrives within 200 ms and Send returns
            // false.
            var transfer = new XModemTransfer { WaitForHelloTimeout = TimeSpan.FromMilliseconds(200) };
            Assert.False(await transfer.Send(sender, new byte[10], CancellationToken.None));

            var (sender2, receiver2) = await ConnectedPair();
            // The receiver refuses the first block five times, so Send must give up with false;
            // the receive task is never awaited.
            _ = Receive(receiver2, 5);
            Assert.False(await new XModemTransfer().Send(sender2, new byte[10], CancellationToken.None));
        }
    }
}
