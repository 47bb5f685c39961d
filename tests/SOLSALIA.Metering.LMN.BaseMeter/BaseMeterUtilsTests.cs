/*
 * Unit tests for the base-meter helper types: MeterValue formatting from SML trees and raw values,
 * OBIS list serialisation, device class and server id parsing, hex helpers, a pass-through logging
 * stream, P-256 signature checks and the symmetric message frame. Each test builds its inputs from
 * literal bytes and compares the results with fixed expected values, so any change in encoding or
 * formatting shows up as a mismatch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SOLSALIA.Common.Units;
using SOLSALIA.Metering.Base;
using SOLSALIA.Metering.LMN.BaseMeter;
using SOLSALIA.Metering.LMN.BaseMeter.SymMessages;
using SOLSALIA.Metering.LMN.BaseMeter.Utils;
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.ComplexTypes;
using Xunit;

namespace Tests.LmnBaseMeter
{
    public class BaseMeterUtilsTests
    {
        /// <summary>
        /// Convert.FromHexString throws on spaces or an odd length, which is why the device id
        /// literal has its space removed before parsing.
        /// </summary>
        private static byte[] Bytes(string hex) => Convert.FromHexString(hex);

        /// <summary>
        /// Gives sixteen consecutive byte values starting at first, for example 0x10 to 0x1F, used
        /// here as distinct keys.
        /// </summary>
        private static byte[] Sequence(byte first) => Enumerable.Range(first, 16).Select(i => (byte)i).ToArray();

        [Fact]
        public void MeterValueFromTreeChildren()
        {
            // The value 123456 with scaler -2 gives 123456 × 10^-2 = 1234.56 Wh.
            var scaled = new MeterValue(new List<Tree> { new Tree { Value = 123456UL }, new Tree { Value = new CosemScalerUnit(-2, Unit.WattHour) } }, RegisterIds.ActiveEnergyPlus);
            Assert.Equal(1234.56m, scaled.GetAsDecimal());
            Assert.Equal(Unit.WattHour, scaled.GetUnit());
            Assert.Equal("1234.56 WattHour", scaled.ToString());

            // The firmware version is shown as its ASCII text followed by the raw bytes.
            Assert.Equal("1.02 (31-2E-30-32)", new MeterValue(new byte[] { 0x31, 0x2E, 0x30, 0x32 }, RegisterIds.FirmwareVersion).ToString());
            Assert.Equal("01-02", new MeterValue(new byte[] { 1, 2 }, RegisterIds.FirmwareChecksum).ToString());
            Assert.Equal("True", new MeterValue(true, RegisterIds.GridOptionEnabled).ToString());
            // When a result code is set, it replaces the value in the text, whatever the register.
            Assert.Equal("ResultCode: UnknownObject", new MeterValue(ResultCode.UnknownObject, RegisterIds.VoltageL1).ToString());
            Assert.Equal("1-DRX-000-12345678", new MeterValue(Bytes("0A0144525800 00BC614E".Replace(" ", "")), RegisterIds.DeviceId).ToString());
            Assert.Equal("ResultCode: UnknownObject", new MeterValue(ResultCode.UnknownObject, RegisterIds.DeviceId).ToString());
        }

        [Fact]
        public void RegisterListsSerializeAndDeserialize()
        {
            var ids = new List<ObisId> { RegisterIds.ActiveEnergyPlus, RegisterIds.StatusWord };

            var list = ObisIdListUtils.Serialize(ids);
            // The expected length and offsets are fixed by this encoding, so any layout change
            // breaks them.
            Assert.Equal(141, list.Length);
            Assert.Equal(ids, ObisIdListUtils.Deserialize(list));
            // A buffer too short to hold an entry gives an empty list, not an exception.
            Assert.Empty(ObisIdListUtils.Deserialize(new byte[3]));

            var infoList = ObisIdInfoListUtils.Serialize(ids);
            Assert.Equal(3, infoList[6]);
            Assert.Equal(1, infoList[13]);
            Assert.Equal(ids, ObisIdInfoListUtils.Deserialize(infoList));
        }

        [Fact]
        public void IdsFlagsAndHex()
        {
            Assert.Equal(DeviceClass.SlpThreePhaseSocket, DeviceClassUtils.ToDeviceClass(Bytes("8181C78260FF")));
            Assert.Equal(DeviceClass.Unknown, DeviceClassUtils.ToDeviceClass(Bytes("8181C78200FF")));
            // A socket-specific device class is accepted where its base class register is
            // expected.
            Assert.True(DeviceClass.SlpThreePhaseSocket.CompatibleRegister(DeviceClass.Slp));

            var serverId = new ServerId(Bytes("0A0144525801075BCD15"));
            Assert.Equal("1-DRX-001-123456789", serverId.ToString());
            // A default ServerId formats with serial number 1.
            Assert.Equal("1-DRX-001-00000001", new ServerId().ToString());

            Assert.Equal("RLM, Tariff terminals: True, Auxiliary terminals: False, CurrentTransformer230",
                new DratevexMeterTypeConfigFlags { Rlm = true, TariffTerminals = true, ConnectionType = DratevexMeterConnectionType.CurrentTransformer230 }.ToString());

            // ToByteArray accepts a 0x prefix and both '-' and ':' as separators. ToHexString
            // writes lower case with the separator it is given.
            Assert.Equal(new byte[] { 0x0A, 0xFF, 0x12 }, Hex.ToByteArray("0x0A-FF:12"));
            Assert.Equal("0a ff 12", Hex.ToHexString(new byte[] { 0x0A, 0xFF, 0x12 }, " "));
        }

        [Fact]
        public void LoggingStreamPassesThrough()
        {
            var inner = new MemoryStream();
            var logging = new LoggingStream(inner);
            logging.Write(new byte[] { 1, 2, 3 }, 0, 3);
            // inner is the stream under the logging stream, so rewinding inner lets the logging
            // stream read back what it just wrote.
            inner.Position = 0;
            var buffer = new byte[3];
            Assert.Equal(3, logging.Read(buffer, 0, 3));
            Assert.Equal(new byte[] { 1, 2, 3 }, buffer);
        }

        [Fact]
        public void EccVerifiesSignatures()
        {
            // The 64-byte public key is in raw X||Y form, which is the form Verify takes.
            var publicKey = Bytes("471C3E758C4904285BBA7E53118ED0F524ADEB0757D25BD2F8E7B0D76DFA714CDD520F7ACA8A8B917ACC37F51DE8F0C9BBE3AD858382E702DC25A12D09F7A858");
            var message = Enumerable.Range(0, 96).Select(i => (byte)i).ToArray();
            var signature = Bytes("755ED3014631437F72101E00F1F6B83F0A8ECF6231EA529A1FB9D5183786245CFC7869279C335F505D0AA2BBE6109684500F826B430A3369FF8794139005654A");
            var ecc = new SOLSALIA.Metering.LMN.BaseMeter.Ecc.Ecc();

            Assert.True(ecc.Verify(publicKey, message, signature));
            var curve = Org.BouncyCastle.Asn1.Nist.NistNamedCurves.GetByName("P-256");
            // Prefixing 0x04 turns the raw coordinates into a SEC1 uncompressed point that
            // BouncyCastle can decode. PublicKeyAsBytes must strip that prefix again to match the
            // raw key.
            ecc.PublicKey = new Org.BouncyCastle.Crypto.Parameters.ECPublicKeyParameters(curve.Curve.DecodePoint(new byte[] { 4 }.Concat(publicKey).ToArray()),
                new Org.BouncyCastle.Crypto.Parameters.ECDomainParameters(curve.Curve, curve.G, curve.N));
            Assert.Equal(publicKey, ecc.PublicKeyAsBytes);
            // Flipping one message bit must make the same signature fail.
            message[10] ^= 0x01;
            Assert.False(ecc.Verify(publicKey, message, signature));
        }

        [Fact]
        public void SymMessageFrameBuildsAndParses()
        {
            var macKey = Sequence(0x10);
            var encKey = Sequence(0x20);
            var frame = new SymMessageFrame(SymMessageCommand.Req_2_GetAlgorithms, 5, Bytes("C023"), () => macKey, () => encKey);
            var bytes = frame.ToByteArray();
            Assert.Equal("020000002900000005BB52D031B6C96224AE737FAF9D8EF07501558AEC066BD9371F467B8C6DB2AC62", Convert.ToHexString(bytes));

            // When parsing, the keys are looked up by transmission counter, so the caller can
            // choose keys per message.
            var parsed = new SymMessageFrame(bytes, counter => macKey, counter => encKey);
            Assert.Equal(5u, parsed.TransmissionCounter);
            Assert.Equal(Bytes("C023"), parsed.EncBytes);

            bytes[^1] ^= 0x01;
            // A frame whose last byte was altered must be rejected with an exception, not
            // returned.
            Assert.ThrowsAny<Exception>(() => new SymMessageFrame(bytes, counter => macKey, counter => encKey));
            // SymKeyCalculation.Calc derives a 16-byte key from two 16-byte inputs, and the
            // expected value pins that derivation.
            Assert.Equal("DA5BB8A39F7AF2E9605F7356FAB64121", Convert.ToHexString(SymKeyCalculation.Calc(Enumerable.Repeat((byte)0x11, 16).ToArray(), Enumerable.Repeat((byte)0x22, 16).ToArray())));
        }
    }
}
