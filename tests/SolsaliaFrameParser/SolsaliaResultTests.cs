/*
 * Checks that SolsaliaResultFactory picks the result type from the frame bytes it is given, and
 * that each result type exposes the meter id, medium, time and register values. Version 1
 * readings, a version 2 reading and a status frame are parsed from fixed hex. McloudResultBase is
 * built directly from pipe-separated text.
 */
using System;
using System.Linq;
using System.Text;
using SolsaliaFrameParser;
using Xunit;

namespace Tests.Solsalia
{
    public class SolsaliaResultTests
    {
        /// <summary>
        /// Passes null as the factory's first argument, so parsing in these tests relies only on
        /// the frame bytes.
        /// </summary>
        private static SolsaliaResultBase Parse(string hex)
        {
            return new SolsaliaResultFactory(null, Convert.FromHexString(hex)).Parse();
        }

        /// <summary>
        /// All three frames give meter id 12345678 and one register each. Electricity and gas get
        /// OBIS text as the register name, while temperature gets a plain name and a negative
        /// value.
        /// </summary>
        [Theory]
        [InlineData("514E61BC0040E20100", Medium.Electricity, "1.8.0", "1234.56")]
        [InlineData("594E61BC00D2040000", Medium.Gas, "7-0:3.2.0*255", "12.34")]
        [InlineData("494E61BC00DAFDFFFF", Medium.Temperature, "Temperatur", "-5.5")]
        public void ParsesVersion1Readings(string hex, Medium medium, string name, string value)
        {
            var result = Assert.IsType<SolsaliaResult>(Parse(hex));
            Assert.Equal("12345678", result.MeterId);
            Assert.Equal(medium, result.Medium);
            var register = Assert.Single(result.GetRegisterValues());
            Assert.Equal(name, register.Name);
            Assert.Equal(value, register.Value);
        }

        [Fact]
        public void ParsesVersion2Reading()
        {
            // A version 2 frame gives a SolsaliaResult20 that also carries a UTC timestamp, here
            // midnight on 1 January 2024.
            var result = Assert.IsType<SolsaliaResult20>(Parse("0001224E61BC008000926540E20100"));
            Assert.Equal("12345678", result.MeterId);
            Assert.Equal(new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc), result.Time);
            var register = result.GetRegisterValues().First();
            Assert.Equal("1234.56", register.Value);
        }

        [Fact]
        public void ParsesStatus()
        {
            // A status frame reports the radio quality of the last received packet, the number of
            // connected devices and the device clock in UTC.
            var status = Assert.IsType<SolsaliaStatus>(Parse("0169000403020180EE360080009265E80300009CFFF90B02"));
            Assert.Equal(-100, status.LastReceivedPacket.Rssi);
            Assert.Equal(-7, status.LastReceivedPacket.Snr);
            Assert.Equal(2, status.NumberOfConnectedDevices);
            Assert.Equal(new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc), status.DeviceTime);
        }

        [Fact]
        public void McloudResultSplitsValues()
        {
            // The nine fields separated by pipes each become one register in the same order.
            // Values stay as text, so "21.5" and "0.02" come back exactly as given.
            var values = new McloudResultBase(null, Encoding.UTF8.GetBytes("12|20|21.5|45|1013|120|300|0.4|0.02"), "dev").GetRegisterValues();
            Assert.Equal(9, values.Count);
            Assert.Equal("Temperature", values[2].Name);
            Assert.Equal("21.5", values[2].Value);
            Assert.Equal("0.02", values[8].Value);
        }
    }
}
