/*
 * Unit tests for M-Bus and wireless OMS telegram handling: parsing plain, encrypted and wired
 * frames, mapping data records to OBIS values, and building wired request frames and PadPuls
 * parameter telegrams. Several tests encode the same four records in different framings and check
 * them all with AssertRecords. So one mapping must yield identical ids, values, units and scalers
 * whatever the transport or encryption. Hex literals are compared or parsed exactly, so changing
 * one byte changes the expected result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SOLSALIA.Common.Units;
using SOLSALIA.Metering.MBus;
using SOLSALIA.Metering.MBus.Devices.Relay.PadPuls;
using SOLSALIA.Metering.MBus.OMS;
using SOLSALIA.Metering.Obis;
using Xunit;

namespace Tests.MBus
{
    public class MBusTests
    {
        /// <summary>
        /// Unencrypted wireless telegram carrying the four records that AssertRecords expects.
        /// </summary>
        private const string PlainOms = "4443047856341201077A2A0000000C13785634124C1312345600426C1135046D1E0A3134";
        /// <summary>
        /// AES-128 key shared by the encryption tests.
        /// </summary>
        private static readonly byte[] Key = Convert.FromHexString("000102030405060708090A0B0C0D0E0F");

        /// <summary>
        /// ObisOmsMapping.Convert reports each mapped record through the callback, so the list
        /// keeps the records in order.
        /// </summary>
        private static List<(ObisId Id, object Value, Unit Unit, int Scaler)> ConvertValues(IMBusTelegram telegram)
        {
            var values = new List<(ObisId, object, Unit, int)>();
            ObisOmsMapping.Convert(telegram, (vdb, id, value, unit, scaler) => values.Add((id, value, unit, scaler)));
            return values;
        }

        /// <summary>
        /// Checks manufacturer, ident number and the four mapped records. Every framing of these
        /// records must pass it.
        /// </summary>
        private static void AssertRecords(IMBusTelegram telegram)
        {
            Assert.Equal("ABC", telegram.Manufacturer);
            Assert.Equal(12345678u, telegram.IdentNumber);
            Assert.Equal(4, telegram.VariableDataBlocks.Count);
            var values = ConvertValues(telegram);
            Assert.Equal(new ObisId(8, 0, 1, 0, 0, 255), values[0].Id);
            Assert.Equal(12345678L, Convert.ToInt64(values[0].Value));
            Assert.Equal(Unit.CubicMeter, values[0].Unit);
            // Scaler -3 means the value 12345678 stands for 12345.678 cubic meters.
            Assert.Equal(-3, values[0].Scaler);
            Assert.Equal(new ObisId(8, 0, 1, 2, 0, 1), values[1].Id);
            Assert.Equal(563412L, Convert.ToInt64(values[1].Value));
            Assert.Equal(new DateTime(2024, 5, 17), Convert.ToDateTime(values[2].Value));
            Assert.Equal(new DateTime(2025, 4, 17, 10, 30, 0), Convert.ToDateTime(values[3].Value));
        }

        [Fact]
        public void ParsesWirelessOmsTelegram()
        {
            var telegram = new OmsTelegram();
            Assert.True(telegram.SetData(Convert.FromHexString(PlainOms)));
            Assert.Equal(1, telegram.Version);
            Assert.Equal(MBusMedium.Water, telegram.DeviceType);
            AssertRecords(telegram);

            var heat = new OmsTelegram();
            Assert.True(heat.SetData(Convert.FromHexString("4443047856341201047A2B000000023B7800025D06FF")));
            var values = ConvertValues(heat);
            // 120 with scaler -3 is 0.120 m³/h, and -250 with scaler -2 is -2.50 °C, so signed
            // values keep their sign through the mapping.
            Assert.Equal((120L, Unit.CubicMeterPerHourUncorrected, -3), (Convert.ToInt64(values[0].Value), values[0].Unit, values[0].Scaler));
            Assert.Equal((-250L, Unit.DegreeCelsius, -2), (Convert.ToInt64(values[1].Value), values[1].Unit, values[1].Scaler));

            var empty = new OmsTelegram();
            // A header with no records still parses and gives an empty block list.
            Assert.True(empty.SetData(Convert.FromHexString("4443047856341201077A2A000000")));
            Assert.Empty(empty.VariableDataBlocks);

            var header = new AuthenticationLayerHeader();
            // The first argument is the header type value. Read takes the fields from the stream,
            // and the MAC ends up as its last four bytes.
            header.Read(0x90, new MemoryStream(Convert.FromHexString("0201020304AABB0211223344")));
            Assert.Equal(Convert.FromHexString("11223344"), header.MAC);
        }

        [Fact]
        public void ConvertsVariableLengthNumbersDurationsAndInvalidDates()
        {
            var telegram = new OmsTelegram();
            Assert.True(telegram.SetData(Convert.FromHexString("4443047856341201077A2A0000000D13C35634120D13D234120D13E2FEFF046D1E0A313D02741000")));
            var values = ConvertValues(telegram);
            // The variable-length numbers come out as signed longs, the date record as its raw
            // integer instead of a DateTime, and the duration as 16.
            Assert.Equal(new object[] { 123456L, -1234L, -2L, 0x3D310A1EL, 16L }, values.Select(v => v.Value));
            // This record gets an id built from a 64-bit value.
            Assert.Equal(new ObisId(0x838301FFUL), values[4].Id);
        }

        [Fact]
        public void Mode7TelegramWithoutVerificationBytesIsNotDecrypted()
        {
            const string counter = "01000000", header = "7A2A00200700";
            // 64 hex zeros make 32 zero payload bytes.
            var data = new string('0', 64);
            // The MAC is built from a key derived from Key by CMAC, then a CMAC over the counter,
            // header and data.
            var mac = SOLSALIA.Common.Crypto.Aes128.Cmac(SOLSALIA.Common.Crypto.Aes128.Cmac(Key, Convert.FromHexString("01" + counter + "78563412" + "07070707070707")),
                Convert.FromHexString("25" + counter + header + data));
            var telegram = new OmsTelegram();
            Assert.True(telegram.SetData(Convert.FromHexString("444304785634120107900F002C25" + counter + Convert.ToHexString(mac, 0, 8) + header + data)));
            // Even with this MAC, Decrypt returns false for this payload.
            Assert.False(telegram.Decrypt(Key));
        }

        [Fact]
        public void ExpandedLinkLayerDecryptsInCounterMode()
        {
            // Reads an expanded link layer header followed by data and returns what Decrypt gives
            // for it.
            byte[] Decrypt(byte[] data)
            {
                var header = new ExpandedLinkLayerHeader();
                header.Read(0x8D, new MemoryStream(Convert.FromHexString("204304785634120107010203040501").Concat(data).ToArray()));
                return header.Decrypt(Key, Convert.FromHexString("4304"), Convert.FromHexString("78563412"));
            }

            // Decrypting zeros returns the key stream itself, because counter mode XORs the key
            // stream into the data.
            var keyStream = Decrypt(new byte[20]);
            var data = Enumerable.Range(0, 20).Select(i => (byte)(i < 2 ? 0 : i)).ToArray();
            Assert.Equal(20, keyStream.Length);
            // Decrypting any data must equal the key stream XOR the data, byte by byte.
            Assert.Equal(keyStream.Select((k, i) => (byte)(k ^ data[i])), Decrypt(data));
        }

        [Theory]
        [InlineData("4443047856341201077A2A00200538B8018B6DF69D4FC43AE854C8E3628C08455670A77D2A6D68D8B5F7AB2CBF6D")]
        [InlineData("444304785634120107900F002C2501000000D50FD46E3DF5F6097A2A00200700A94289AC0AB51632A116500DFBC33BB85C6017474CB58EDA2C1B733B5C5CD2EB")]
        [InlineData("4443047856341201078D202A45230120E37C80998511A9E8AB1CDE72F4BF61C380308B408A50443C235B15C437")]
        public void DecryptsOmsTelegram(string hex)
        {
            var telegram = new OmsTelegram();
            Assert.True(telegram.SetData(Convert.FromHexString(hex)));
            Assert.True(telegram.IsEncrypted);
            Assert.True(telegram.Decrypt(Key));
            AssertRecords(telegram);
        }

        [Fact]
        public void ParsesWiredFrames()
        {
            var telegram = new MBusTelegram();
            Assert.True(telegram.SetData(Convert.FromHexString("6825256808057278563412430401072A0000000C13785634124C1312345600426C1135046D1E0A31342C16")));
            Assert.Equal(5, telegram.Address);
            // The wired long frame carries the same records as PlainOms.
            AssertRecords(telegram);

            var shortFrame = new MBusTelegram();
            Assert.True(shortFrame.SetData(Convert.FromHexString("105BFE5916")));
            Assert.Equal(0xFE, shortFrame.Address);
            // The short frame parses with address 0xFE and direction Calling.
            Assert.Equal(TelegramDirection.Calling, shortFrame.Direction);

            var built = new MBusTelegram(0x7B, 0xFE);
            // Building a telegram from a control byte and an address sets the same fields that
            // parsing does.
            Assert.Equal((0xFE, TelegramDirection.Calling), (built.Address, built.Direction));

        }

        [Fact]
        public void BuildsWiredFrames()
        {
            // The expected frames are exact, down to the checksum and stop byte.
            Assert.Equal("680B0B6873FD5278563412FFFFFFFFD216", Convert.ToHexString(MBusTelegramFactory.SlaveSelectionTelegram(12345678)));
            Assert.Equal("107B058016", Convert.ToHexString(MBusTelegramFactory.RequestClass2Data(5)));
            Assert.Equal("68060668530151017A022216", Convert.ToHexString(MBusTelegramFactory.ChangePrimaryAddressTelegram(1, 2)));

            var search = new SlaveSearchAddresses();
            Assert.Equal(0x0FFFFFFFu, search.Address);
            // On a collision the search fixes the next digit to 0, going from 0x0FFFFFFF to
            // 0x00FFFFFF, and returns true.
            Assert.True(search.OnCollision());
            Assert.Equal(0x00FFFFFFu, search.Address);
            // MoveNext steps that fixed digit, going from 0x00FFFFFF to 0x01FFFFFF.
            Assert.True(search.MoveNext());
            Assert.Equal(0x01FFFFFFu, search.Address);
        }

        [Fact]
        public void SubUnitBecomesObisChannel()
        {
            var telegram = new OmsTelegram();
            // The same records as PlainOms, except that the first one is tagged with sub-unit 1.
            Assert.True(telegram.SetData(Convert.FromHexString("4443047856341201077A2A000000844013785634124C1312345600426C1135046D1E0A3134")));
            Assert.Equal(1u, telegram.VariableDataBlocks[0].DataInfoField.DeviceUnit);
            // The sub-unit becomes the B field of the OBIS id.
            Assert.Equal(1, ConvertValues(telegram)[0].Id.B);
        }

        [Fact]
        public void PadPulsParameters()
        {
            Assert.Equal("681D1D6853FD51017F01017A05077921436587FFFFFF070C13674523010F400101B616", Convert.ToHexString(
                PadPulsParameterTelegramFactory.UpdateCounterAndAddress(1234567, PadPulsVif.Liter1, 1, 1, true, 87654321, 5, 1, MBusMedium.Water)));

            // A 53-byte reply with only a few fields set; all other bytes stay zero.
            var reply = new byte[53];
            Convert.FromHexString("78563412").CopyTo(reply, 7);
            reply[14] = (byte)MBusMedium.Water;
            Convert.FromHexString("67452301").CopyTo(reply, 21);
            reply[47] = 0x41;
            reply[48] = 0x12;
            var parameters = PadPulsParameterRecord.Parse(reply);
            Assert.Equal(12345678, parameters.Address);
            Assert.Equal(1234567L, parameters.CurrentCounter);
            Assert.Equal(1, parameters.Port);
            Assert.True(parameters.LongSampling);
            Assert.Equal(12, parameters.NumeratorOfPulseIncrement);
            // A reply one byte short is rejected with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => PadPulsParameterRecord.Parse(new byte[52]));
        }
    }
}
