// Stand-in for a DRATEVEX DVS74 meter (a device, not shipped): the meter side of IEC 62056-21 mode C on a
// TCP port of 127.0.0.1, with a register table, a clock and a stored load profile that its answers come from.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SOLSALIA.Metering.DRATEVEX.Dvs74.Communication;

namespace Dvs74MeterStandIn
{
    public class Dvs74Meter : IDisposable
    {
        private const byte SOH = 0x01, STX = 0x02, ETX = 0x03, EOT = 0x04, ACK = 0x06, NAK = 0x15;

        private TcpListener listener;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        /// <summary>Register table: id as sent in R1 (e.g. "01-00:01.08.00.FF") to "value" or "value*unit".</summary>
        public ConcurrentDictionary<string, string> Registers { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>The ident without "/" and line end; the baud character is at index 3.</summary>
        public string Ident { get; set; } = "DRX5DVS74";

        /// <summary>The read password that P1 must carry, or null when none is needed.</summary>
        public string Password { get; set; }

        public string PasswordOperand { get; set; } = "12345678";

        /// <summary>Offset of the meter clock to the local time (set by W2 C003).</summary>
        public TimeSpan ClockOffset { get; set; }

        public DateTime Clock => DateTime.Now + ClockOffset;

        public DateTime ProfileStartUtc { get; set; } = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public int ProfilePeriodMinutes { get; set; } = 15;

        /// <summary>Profile channels: id and unit.</summary>
        public List<(string Id, string Unit)> ProfileChannels { get; } = new List<(string, string)> { ("1.5", "kW"), ("2.5", "kW") };

        /// <summary>One row of channel values per period, from <see cref="ProfileStartUtc"/> on.</summary>
        public List<decimal[]> ProfileValues { get; } = new List<decimal[]>();

        public int ProfileLinesPerBlock { get; set; } = 2;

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

                _ = Serve(client);
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                var connection = new Connection(client.GetStream(), stop.Token);
                try
                {
                    while (true)
                    {
                        var b = await connection.ReadByte(Timeout.InfiniteTimeSpan);
                        if (b == '/')
                        {
                            await SignOn(connection);
                        }
                        else if (b == SOH)
                        {
                            var frame = await connection.ReadFrame();
                            // A frame whose BCC does not match is dropped here with no reply, so
                            // the client gets nothing back; an IEC 62056-21 meter in programming
                            // mode answers NAK to such a frame so the client can repeat it.
                            if (frame != null)
                            {
                                await HandleCommand(connection, frame);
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

        private async Task SignOn(Connection connection)
        {
            // The request is read up to its line end and discarded, so any device address in it is
            // ignored; this stub answers every sign-on, unlike an IEC 62056-21 meter, which stays
            // silent when the request names an address other than its own.
            while (await connection.ReadByte(Timeout.InfiniteTimeSpan) != '\n')
            {
            }

            await connection.Write(Encoding.ASCII.GetBytes("/" + Ident + "\r\n"));
            var optionSelect = await connection.ReadByte(TimeSpan.FromSeconds(1));
            if (optionSelect != ACK)
            {
                await SendReadout(connection);
                return;
            }

            var option = new byte[5];
            for (int i = 0; i < option.Length; i++)
            {
                option[i] = (byte)await connection.ReadByte(TimeSpan.FromSeconds(1));
            }

            // Only the mode character of the option select is checked, and the protocol character
            // before it is accepted whatever its value, whereas an IEC 62056-21 meter acts on the
            // protocol character.
            if (option[2] == '0')
            {
                await SendReadout(connection);
                return;
            }

            if (option[1] != '0')
            {
                // the client changes its baud rate and discards its input first (350 ms and more on a busy machine)
                await Task.Delay(1000, stop.Token);
            }

            await connection.SendFrame(SOH, "P0\x02(" + PasswordOperand + ")", ETX);
        }

        private async Task SendReadout(Connection connection)
        {
            var text = new StringBuilder();
            var now = Clock;
            var clock = new Dictionary<string, string> { ["01-00:00.09.01.FF"] = now.ToString("HHmmss"), ["01-00:00.09.02.FF"] = now.ToString("yyMMdd") };
            foreach (var register in Registers.Concat(clock).OrderBy(r => r.Key, StringComparer.Ordinal))
            {
                text.Append(register.Key + "(" + register.Value + ")\r\n");
            }

            await connection.SendFrame(STX, text + "!\r\n", ETX);
        }

        private async Task HandleCommand(Connection connection, string frame)
        {
            var command = frame.Substring(0, 2);
            var data = frame.Length > 3 ? frame.Substring(3) : string.Empty;
            var open = data.IndexOf('(');
            var id = open < 0 ? data : data.Substring(0, open);
            var value = open < 0 ? string.Empty : data.Substring(open + 1, data.IndexOf(')', open) - open - 1);
            switch (command)
            {
                case "B0":
                    return;
                case "P1":
                    var expected = Password == null ? null : Iec1107MeterCommunicationAsync.ReallinEncryptPassword(Password.PadLeft(6, '0'), PasswordOperand);
                    await connection.Write(new[] { expected == null || expected == value ? ACK : NAK });
                    return;
                case "R1":
                case "R2":
                    if (id == "C003")
                    {
                        await connection.SendFrame(STX, "C003(" + Clock.ToString("yyMMddHHmmss") + "0000)", ETX);
                    }
                    else if (Registers.TryGetValue(id, out var registerValue))
                    {
                        await connection.SendFrame(STX, id + "(" + registerValue + ")", ETX);
                    }
                    else
                    {
                        await connection.SendFrame(STX, "(ERROR)", ETX);
                    }

                    return;
                case "W1":
                case "W2":
                case "W5":
                case "E2":
                    if (id == "C003")
                    {
                        ClockOffset = DateTime.ParseExact(value.Substring(0, 12), "yyMMddHHmmss", CultureInfo.InvariantCulture) - DateTime.Now;
                    }
                    else
                    {
                        Registers[id] = value;
                    }

                    await connection.Write(new[] { ACK });
                    return;
                case "R5":
                case "R6":
                    await SendProfile(connection, command == "R6", value);
                    return;
                default:
                    await connection.SendFrame(STX, "(ERROR)", ETX);
                    return;
            }
        }

        private async Task SendProfile(Connection connection, bool inBlocks, string range)
        {
            var limits = range.Split(';');
            var from = ParseRequestTime(limits[0], DateTime.MinValue);
            var to = ParseRequestTime(limits.Length > 1 ? limits[1] : string.Empty, DateTime.MaxValue);
            var period = TimeSpan.FromMinutes(ProfilePeriodMinutes);
            var rows = Enumerable.Range(0, ProfileValues.Count)
                .Where(i => ProfileStartUtc + period * i >= from && ProfileStartUtc + period * i <= to).ToList();
            var lines = new List<string>();
            if (rows.Count > 0)
            {
                var header = new StringBuilder("P.01(2" + (ProfileStartUtc + period * rows[0]).ToString("yyMMddHHmmss") + ")(00)(" + ProfilePeriodMinutes + ")(" + ProfileChannels.Count + ")");
                foreach (var channel in ProfileChannels)
                {
                    header.Append("(" + channel.Id + ")(" + channel.Unit + ")");
                }

                lines.Add(header.ToString());
                lines.AddRange(rows.Select(i => string.Concat(ProfileValues[i].Select(v => "(" + v.ToString(CultureInfo.InvariantCulture) + ")"))));
            }

            var blocks = new List<string>();
            var size = inBlocks ? ProfileLinesPerBlock : Math.Max(1, lines.Count);
            for (int i = 0; i < lines.Count || blocks.Count == 0; i += size)
            {
                blocks.Add(string.Join("\r\n", lines.Skip(i).Take(size)));
            }

            for (int i = 0; i < blocks.Count; i++)
            {
                var last = i == blocks.Count - 1;
                do
                {
                    await connection.SendFrame(STX, blocks[i] + (last ? "\r\n" : string.Empty), last ? ETX : EOT);
                }
                while (!last && await connection.ReadByte(TimeSpan.FromSeconds(5)) == NAK);
            }
        }

        private static DateTime ParseRequestTime(string text, DateTime none)
        {
            return string.IsNullOrEmpty(text) ? none
                : DateTime.ParseExact(text, "yyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal).ToUniversalTime();
        }

        private class Connection
        {
            private readonly NetworkStream stream;
            private readonly CancellationToken token;
            private readonly byte[] buffer = new byte[512];
            private int count;
            private int position;

            public Connection(NetworkStream stream, CancellationToken token)
            {
                this.stream = stream;
                this.token = token;
            }

            /// <summary>Reads one byte; -1 when nothing came within the timeout.</summary>
            public async Task<int> ReadByte(TimeSpan timeout)
            {
                if (position == count)
                {
                    using (var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(token))
                    {
                        timeoutSource.CancelAfter(timeout);
                        try
                        {
                            count = await stream.ReadAsync(buffer, 0, buffer.Length, timeoutSource.Token);
                            position = 0;
                        }
                        catch (OperationCanceledException) when (!token.IsCancellationRequested)
                        {
                            return -1;
                        }
                    }

                    if (count == 0)
                    {
                        throw new EndOfStreamException();
                    }
                }

                return buffer[position++];
            }

            /// <summary>Reads the rest of a frame after SOH up to ETX and its BCC; null on a BCC error.</summary>
            public async Task<string> ReadFrame()
            {
                var frame = new List<byte>();
                byte bcc = 0;
                int b;
                do
                {
                    b = await ReadByte(Timeout.InfiniteTimeSpan);
                    bcc ^= (byte)b;
                    frame.Add((byte)b);
                }
                while (b != ETX);

                var received = await ReadByte(Timeout.InfiniteTimeSpan);
                return received == bcc ? Encoding.ASCII.GetString(frame.ToArray(), 0, frame.Count - 1) : null;
            }

            public async Task SendFrame(byte start, string content, byte end)
            {
                var frame = new List<byte> { start };
                frame.AddRange(Encoding.ASCII.GetBytes(content));
                frame.Add(end);
                frame.Add(BccCalculator.Calc(frame.ToArray()));
                await Write(frame.ToArray());
            }

            public Task Write(byte[] data)
            {
                return stream.WriteAsync(data, 0, data.Length, token);
            }
        }
    }
}
