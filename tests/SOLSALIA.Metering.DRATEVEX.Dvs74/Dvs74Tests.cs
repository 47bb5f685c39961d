using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dvs74MeterStandIn;
using SOLSALIA.Common.Units;
using SOLSALIA.Metering.Base;
using SOLSALIA.Metering.DRATEVEX.Dvs74;
using SOLSALIA.Metering.DRATEVEX.Dvs74.Communication;
using SOLSALIA.Metering.DRATEVEX.Dvs74.Conversion;
using SOLSALIA.Metering.Obis;
using Xunit;

namespace Tests.Dvs74
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own meter, set up here
    /// and disposed in Dispose.
    /// </summary>
    public class Dvs74Tests : IDisposable
    {
        private readonly Dvs74Meter meter = new Dvs74Meter();
        /// <summary>
        /// A 60-second limit for every call, so a hang fails the test instead of blocking it.
        /// </summary>
        private readonly CancellationToken token = new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token;

        public Dvs74Tests()
        {
            // Values are stored as the meter sends them, with the unit after '*'.
            meter.Registers["01-00:01.08.00.FF"] = "000123.456*kWh";
            meter.Registers["01-00:10.07.00.FF"] = "-01.5*kW";
            meter.Registers["01-00:5E.31.01.06"] = "1";
            for (int i = 0; i < 8; i++)
            {
                // Eight profile rows with two channels: the first goes 0, 0.25, … 1.75 and the
                // second stays at 1.5.
                meter.ProfileValues.Add(new[] { 0.25m * i, 1.5m });
            }

            meter.Start();
        }

        public void Dispose()
        {
            meter.Dispose();
        }

        private async Task<Iec1107MeterCommunicationAsync> Connect()
        {
            var client = new TcpClient();
            await client.ConnectAsync("127.0.0.1", meter.Port);
            return new Iec1107MeterCommunicationAsync(new TcpCommStreamAsync(client), new DefaultIec1107Device(), false, null);
        }

        [Fact]
        public async Task ModeCSessionReadsWritesAndReadsProfile()
        {
            // The meter only accepts a P1 that matches this password.
            meter.Password = "123456";
            // The clock is set back three days so that WriteDateTime has a visible effect to
            // check.
            meter.ClockOffset = TimeSpan.FromDays(-3);
            var communication = await Connect();

            await communication.OpenModeC(string.Empty, "123456", string.Empty, token);
            Assert.Equal("/DRX5DVS74", communication.LastReceivedIdent);

            Assert.Equal("000123.456", await communication.ReadParam("01-00:01.08.00.FF", token));
            Assert.Equal("1", await communication.ReadParam("01-00:5E.31.01.06", token));
            // An unknown register comes back as the text "ERROR", not as an exception.
            Assert.Equal("ERROR", await communication.ReadParam("01-00:63.63.63.FF", token));

            Assert.True(await communication.WriteParameter("01-00:5E.31.01.07", "4711", token));
            Assert.Equal("4711", await communication.ReadParam("01-00:5E.31.01.07", token));
            // Execute stores the value in the meter's register table, which is checked directly.
            Assert.True(await communication.Execute("01-00:60.32.00.FF", "1", token));
            Assert.Equal("1", meter.Registers["01-00:60.32.00.FF"]);
            Assert.True(await communication.WriteDateTime(string.Empty, token));
            // After WriteDateTime the meter clock is within 5 s of the PC clock.
            Assert.InRange((meter.Clock - DateTime.Now).TotalSeconds, -5, 5);

            // ReadProfile takes local times; the first value's timestamp must come back as 00:30
            // UTC.
            var start = new DateTime(2024, 1, 1, 0, 30, 0, DateTimeKind.Utc).ToLocalTime();
            // 60 minutes at a 900-second period gives 5 values (00:30 to 01:30, both ends
            // included), and kW values from 0.5 to 1.5 become 500 to 1500 W.
            var profile = ProfileConversion.Convert(await communication.ReadProfile("P.01", start, start.AddMinutes(60), null, token));
            Assert.Equal(900, profile.MeasurementPeriod);
            Assert.Equal(2, profile.Channels.Count);
            Assert.Equal(new ObisId(0, 0, 1, 5, 0, 255), profile.Channels[0].Obis);
            Assert.Equal(Unit.Watt, profile.Channels[0].Unit);
            Assert.Equal(new[] { 500m, 750m, 1000m, 1250m, 1500m }, profile.Channels[0].Values.Select(v => v.Value));
            Assert.Equal(new DateTime(2024, 1, 1, 0, 30, 0, DateTimeKind.Utc), profile.Channels[1].Values[0].Timestamp);
            Assert.Equal(1500m, profile.Channels[1].Values[4].Value);
            // The empty line after the data adds no value; only (0.5) gives one, 500 W.
            var withBlankLine = ProfileConversion.Convert(new MemoryStream(Encoding.ASCII.GetBytes("P.01(2240101003000)(00)(15)(1)(1.5)(kW)\r\n(0.5)\r\n\r\n")));
            Assert.Equal(500m, Assert.Single(withBlankLine.Channels[0].Values).Value);

            await communication.Close(token);
        }

        [Fact]
        public async Task ModeCSessionOverEchoingSevenEvenLine()
        {
            meter.Password = "123456";
            var client = new TcpClient();
            await client.ConnectAsync("127.0.0.1", meter.Port);
            var communication = new Iec1107MeterCommunicationAsync(new SevenEvenEchoLine(client), new DefaultIec1107Device(), false, null);

            await communication.OpenModeC(string.Empty, "123456", string.Empty, token);
            Assert.Equal("/DRX5DVS74", communication.LastReceivedIdent);
            Assert.Equal("000123.456", await communication.ReadParam("01-00:01.08.00.FF", token));
        }

        /// <summary>A line in 7 data bits with even parity that echoes every byte the client sends.</summary>
        private class SevenEvenEchoLine : TcpCommStreamAsync
        {
            private readonly Queue<byte> echo = new Queue<byte>();

            public SevenEvenEchoLine(TcpClient client) : base(client)
            {
            }

            /// <summary>
            /// Echoed bytes are returned first, as on a real echoing line, and only then is the
            /// socket read.
            /// </summary>
            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token)
            {
                var read = 0;
                while (echo.Count > 0 && read < count)
                {
                    buffer[offset + read++] = echo.Dequeue();
                }

                if (read > 0)
                {
                    return read;
                }

                read = await base.ReadAsync(buffer, offset, count, token);
                for (var i = offset; i < offset + read; i++)
                {
                    // Sets bit 7 when the byte has an odd number of ones, so each byte gets even
                    // parity: '1' (0x31, three ones) becomes 0xB1.
                    buffer[i] |= (byte)(BitOperations.PopCount(buffer[i]) % 2 << 7);
                }

                return read;
            }

            public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token)
            {
                var sent = buffer.Skip(offset).Take(count).ToArray();
                foreach (var b in sent)
                {
                    echo.Enqueue(b);
                }

                return base.WriteAsync(sent.Select(b => (byte)(b & 0x7F)).ToArray(), 0, count, token);
            }

            public override void DiscardInBuffer()
            {
                // A discard must also drop pending echo bytes, or they would be read as the next
                // answer.
                echo.Clear();
                base.DiscardInBuffer();
            }
        }

        [Fact]
        public async Task DataReadoutConvertsToRegisterValues()
        {
            // With the meter clock 40 days behind, the timestamp check below shows that
            // GetTimestamp follows the meter clock, not the PC's.
            meter.ClockOffset = TimeSpan.FromDays(-40);
            var communication = await Connect();

            var list = await communication.ReadList(null, null, true, token);

            var values = new ListConversionDvs74().Convert(list);
            var energy = values.Single(v => v.Id == new ObisId(1, 0, 1, 8, 0, 255));
            // 123.456 kWh is scaled to 123456 Wh.
            Assert.Equal(123456m, energy.Value);
            Assert.Equal(Unit.WattHour, energy.Unit);
            // DVS74 ids are hex, so 10.07 is OBIS 16.7 and -1.5 kW becomes -1500 W.
            Assert.Equal(-1500m, values.Single(v => v.Id == new ObisId(1, 0, 16, 7, 0, 255)).Value);
            Assert.InRange((new ListConversionDvs74().GetTimestamp(values) - meter.Clock).TotalSeconds, -5, 1);
        }

        [Fact]
        public async Task RefusedPasswordThrows()
        {
            meter.Password = "000001";
            var communication = await Connect();

            // The refused password surfaces as a plain Exception with this message.
            var refused = await Assert.ThrowsAsync<Exception>(() => communication.OpenModeC(string.Empty, "123456", string.Empty, token));
            Assert.Equal("Password P1 wasn't accepted", refused.Message);
        }

        [Fact]
        public async Task ClosedConnectionFailsRead()
        {
            var communication = await Connect();
            await communication.OpenModeC(string.Empty, "123456", string.Empty, token);
            // Disposing the meter drops the connection in the middle of the session; the read must
            // then fail with an IOException within the shorter 10-second limit.
            meter.Dispose();

            var shortToken = new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;
            await Assert.ThrowsAnyAsync<IOException>(() => communication.ReadParam("01-00:01.08.00.FF", shortToken));
        }

    }

    public class Dvs74ConversionTests
    {
        [Fact]
        public void VdewListConversion()
        {
            // Five data lines before "!" give five values; the second parenthesis of 1.6.0 is its
            // timestamp, and 0.9.1 and 0.9.2 give the time and date for GetTimestamp.
            var text = "1.8.0(001234.5*kWh)\r\n0.9.1(123456)\r\n0.9.2(240115)\r\n1.6.0(0012.3*kW)(2401151230)\r\nC.1(ABC)\r\n!\r\n";
            var conversion = new ListConversionBase();
            var values = conversion.Convert(new MemoryStream(Encoding.ASCII.GetBytes(text)));

            Assert.Equal(5, values.Length);
            // 001234.5 kWh becomes 1234500 Wh; the text value ABC below has no unit, so it counts
            // as unitless.
            Assert.Equal(1234500m, values[0].Value);
            Assert.Equal(Unit.WattHour, values[0].Unit);
            Assert.Equal(new DateTime(2024, 1, 15, 12, 30, 0), values[3].Timestamp);
            Assert.Equal("ABC", values[4].Value);
            Assert.Equal(Unit.UnitlessOrCount, values[4].Unit);
            Assert.Equal(new DateTime(2024, 1, 15, 12, 34, 56), conversion.GetTimestamp(values));
        }

        [Fact]
        public void HelpersWithoutDevice()
        {
            // A fixed password and key must always give this result.
            Assert.Equal("AECE2129F4F2", Iec1107MeterCommunicationAsync.ReallinEncryptPassword("123456", "12345678"));
            // The leading 0x01 is not included: 0x42 ^ 0x30 ^ 0x03 = 0x71.
            Assert.Equal(0x71, BccCalculator.Calc(new byte[] { 0x01, 0x42, 0x30, 0x03 }));
            Assert.Equal(9600, BaudModeHelper.ToBaudrate((byte)'5'));
            Assert.Equal(BaudMode.B9600, BaudModeHelper.ToBaudMode((byte)'E'));
            // An unknown baud character falls back to A300.
            Assert.Equal(BaudMode.A300, BaudModeHelper.ToBaudMode((byte)'Z'));

            // Each group is written as two hex digits, so 0x60 becomes "60".
            Assert.Equal("01-00:60.05.01.FF", new ObisId(1, 0, 0x60, 5, 1, 255).ToDvs74ObisId());
            Assert.Equal(new ObisId(1, 0, 0x60, 5, 1, 255), "01-00:60.05.01.FF".ParseDvs74Id());
            // An id with too few groups gives ObisId.Invalid instead of throwing.
            Assert.Equal(ObisId.Invalid, "01-00:60.05".ParseDvs74Id());

            // The 13-character form gives a UTC time, and the 12-character form a time of
            // unspecified kind.
            Assert.Equal(new DateTime(2024, 7, 1, 10, 0, 0, DateTimeKind.Utc), TimestampConversion.ParseZSTs13("2240701100000"));
            Assert.Equal(new DateTime(2024, 7, 1, 10, 0, 0), TimestampConversion.ParseZST12("240701100000"));
            var device = new DefaultIec1107Device();
            Assert.Equal(new DateTime(2024, 7, 1, 10, 20, 30), device.ParseDateTime("0240701", "0102030"));
            Assert.Equal(new DateTime(2024, 7, 1, 10, 20, 30), device.ParseDateTime("(2407011020300001)"));
            // A non-digit in the time gives DateTime.MinValue instead of an exception.
            Assert.Equal(DateTime.MinValue, device.ParseDateTime("(24070110203x0001)"));
            // W1 sends the id and value without the password, while W5 adds the password in a
            // second parenthesis.
            Assert.Equal("W1\u000201-00:5E.31.01.07(12)", device.CreateWriteCommand("01-00:5E.31.01.07", "12", "pw"));
            device.ParameterWriteCommand = WriteCommand.W5;
            Assert.Equal("W5\u0002C.1(12)(pw)", device.CreateWriteCommand("C.1", "12", "pw"));
        }

        [Fact]
        public void ToUtcChoosesOffsetInAmbiguousHour()
        {
            // On 2024-10-27 the hour from 02:00 to 03:00 happens twice in Berlin. true picks UTC+2
            // (00:30 UTC) and false picks UTC+1 (01:30 UTC). A January time is always UTC+1.
            var berlin = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");
            var ambiguous = new DateTime(2024, 10, 27, 2, 30, 0);
            Assert.Equal(new DateTime(2024, 10, 27, 0, 30, 0), SOLSALIA.Common.Utils.TimeZoneExtensions.ToUtc(ambiguous, berlin, true));
            Assert.Equal(new DateTime(2024, 10, 27, 1, 30, 0), SOLSALIA.Common.Utils.TimeZoneExtensions.ToUtc(ambiguous, berlin, false));
            Assert.Equal(new DateTime(2024, 1, 15, 11, 0, 0), SOLSALIA.Common.Utils.TimeZoneExtensions.ToUtc(new DateTime(2024, 1, 15, 12, 0, 0), berlin, true));
        }
    }
}
