/*
 * Tests for the LoRa packet helpers. Data frames are built with CreatePhyPayloadPacket, turned
 * into bytes by SerializePhyPayload and read back by DeserializeBase64Payload, with the MIC
 * checked against the session keys. Other tests cover MAC commands carried in FOpts or on port 0,
 * Semtech UDP datagrams and their rxpk/stat JSON, and a join request answered by a join accept
 * that also yields the derived session keys. All expected values are fixed bytes, so any change to
 * field order, encryption or MIC computation breaks them.
 */
using System;
using System.Linq;
using System.Text;
using LoRaLib;
using LoRaLib.Mac;
using LoRaLib.Mac.Commands;
using LoRaLib.Phy;
using LoRaLib.Udp;
using Xunit;

namespace Tests.LoRa
{
    public class PacketizerTests
    {
        private static readonly byte[] NwkSKey = Convert.FromHexString("2B7E151628AED2A6ABF7158809CF4F3C");
        private static readonly byte[] AppSKey = Convert.FromHexString("000102030405060708090A0B0C0D0E0F");
        /// <summary>
        /// Expected bytes of the uplink built in UplinkSerializesAndDeserializes;
        /// SemtechUdpDatagrams expects the base64 data of its rxpk to decode to the same bytes.
        /// </summary>
        private const string Uplink = "4034120B2600010001538C9CC4A35C042D2F9103086C";

        [Fact]
        public void UplinkSerializesAndDeserializes()
        {
            var payload = Convert.FromHexString("514E61BC0040E20100");
            // The fourth argument is the frame counter (header.FCnt reads back 1) and the fifth
            // the port, which FramesWithoutPortOrOnPortZero sets to null or 0.
            var phy = Packetizer.CreatePhyPayloadPacket(MessageType.UnconfirmedDataUp, 0x260B1234, payload.ToArray(), 1, 1);
            // The fourth argument stays null here; JoinRequestAndAccept passes the app key in that
            // place.
            Assert.Equal(Uplink, Convert.ToHexString(Packetizer.SerializePhyPayload(phy, NwkSKey, AppSKey, null)));

            var base64 = Convert.ToBase64String(Convert.FromHexString(Uplink));
            var (read, valid) = Packetizer.DeserializeBase64Payload(base64, NwkSKey, AppSKey);
            Assert.True(valid);
            Assert.Equal(payload, read.MacPayload.FrmPayloadPlain);
            // With AppSKey in place of NwkSKey the MIC does not match, and the result is (null,
            // false) rather than an exception.
            Assert.Equal((null, false), Packetizer.DeserializeBase64Payload(base64, AppSKey, AppSKey));

            // Reads only the unencrypted header; the out value is filled only for join requests,
            // so it is null for this data frame.
            var header = Packetizer.DeserializeFrameHeader(base64, out var joinRequest);
            Assert.Null(joinRequest);
            Assert.Equal(0x260B1234u, header.DeviceAddress);
            Assert.Equal(1, header.FCnt);
            Assert.False(header.FCtrlAck);
            // CheckMic works on the raw bytes plus the parsed header, independently of the full
            // deserialization above.
            Assert.True(Packetizer.CheckMic(Convert.FromHexString(Uplink), PacketDirection.Uplink, header, NwkSKey));

            phy.MessageType = MessageType.ConfirmedDataUp;
            Assert.Equal(MessageType.ConfirmedDataUp, phy.MessageType);
        }

        [Fact]
        public void ClosestRasterStep()
        {
            var hour = TimeSpan.FromHours(1);
            // Rounds to the nearest raster step: 00:10 is closer to 00:00 than to 01:00, while
            // 10:50 rounds up to 11:00.
            Assert.Equal(new DateTime(2024, 1, 1, 0, 0, 0), new DateTime(2024, 1, 1, 0, 10, 0).GetClosestInRaster(hour));
            Assert.Equal(new DateTime(2024, 1, 1, 11, 0, 0), new DateTime(2024, 1, 1, 10, 50, 0).GetClosestInRaster(hour));
        }

        [Fact]
        public void FramesWithoutPortOrOnPortZero()
        {
            // No port (null), frame counter 2, the ack flag set (read back at the FCtrlAck check)
            // and one FOpts byte, which a downlink reads as DevStatusReq.
            var noPort = Packetizer.CreatePhyPayloadPacket(MessageType.UnconfirmedDataDown, 0x260B1234, new byte[0], 2, null, true, false, new byte[] { 0x06 });
            var bytes = Packetizer.SerializePhyPayload(noPort, NwkSKey, AppSKey, null);
            // 13 bytes = 1 MHDR + 4 DevAddr + 1 FCtrl + 2 FCnt + 1 FOpts + 4 MIC; with no port
            // there is neither an FPort byte nor an FRMPayload.
            Assert.Equal(13, bytes.Length);
            var (read, valid) = Packetizer.DeserializeBase64Payload(Convert.ToBase64String(bytes), NwkSKey, AppSKey);
            Assert.True(valid);
            Assert.True(read.MacPayload.Fhdr.FCtrlAck);
            Assert.IsType<DevStatusReq>(Assert.Single(read.GetMacCommands()));

            // Two uplink answers are concatenated into FOpts, and GetMacCommands must return them
            // in the same order.
            var answers = new RxParamSetupRes().Buffer.Concat(new DevStatusRes { Battery = 254 }.Buffer).ToArray();
            var withAnswers = Packetizer.CreatePhyPayloadPacket(MessageType.UnconfirmedDataUp, 0x260B1234, new byte[0], 4, null, false, false, answers);
            (read, valid) = Packetizer.DeserializeBase64Payload(Convert.ToBase64String(Packetizer.SerializePhyPayload(withAnswers, NwkSKey, AppSKey, null)), NwkSKey, AppSKey);
            Assert.True(valid);
            Assert.Equal(new[] { typeof(RxParamSetupRes), typeof(DevStatusRes) }, read.GetMacCommands().Select(c => c.GetType()));

            // On port 0 the MAC commands travel as FRMPayload, and after deserialization
            // FrmPayloadPlain must give back exactly these bytes.
            var macInPayload = new byte[] { 0x02, 0x03, 0x07 };
            var portZero = Packetizer.CreatePhyPayloadPacket(MessageType.UnconfirmedDataUp, 0x260B1234, macInPayload.ToArray(), 3, 0);
            bytes = Packetizer.SerializePhyPayload(portZero, NwkSKey, AppSKey, null);
            (read, valid) = Packetizer.DeserializeBase64Payload(Convert.ToBase64String(bytes), NwkSKey, AppSKey);
            Assert.True(valid);
            Assert.Equal(macInPayload, read.MacPayload.FrmPayloadPlain);
        }

        [Fact]
        public void SemtechUdpDatagrams()
        {
            var json = "{\"rxpk\":[{\"time\":\"2024-01-01T12:00:00.000000Z\",\"tmst\":3512348611,\"chan\":2,\"rfch\":0,\"freq\":868.5,\"stat\":1,\"modu\":\"LORA\",\"datr\":\"SF7BW125\",\"codr\":\"4/5\",\"lsnr\":9.5,\"rssi\":-42,\"size\":22,\"data\":\"QDQSCyYAAQABU4ycxKNcBC0vkQMIbA==\"}]}";
            // A 12-byte header (version 2, token ABCD, id 00, 8-byte gateway id) followed by the
            // JSON body, as the asserts below read back.
            var datagram = Convert.FromHexString("02ABCD00AA555A0000000101").Concat(Encoding.ASCII.GetBytes(json)).ToArray();

            var frame = Packetizer.DeserializeUdpFrame(datagram);
            Assert.Equal(2, frame.ProtocolVersion);
            Assert.Equal(MessageId.PushData, frame.MessageId);
            Assert.Equal(0xABCD, frame.RandomToken);
            Assert.Equal("AA555A0000000101", Convert.ToHexString(frame.GatewayId));
            var rxpk = Assert.Single(Packetizer.DeserializeRxpkFromUdpFrame(frame));
            Assert.Equal(1, rxpk.CrcStatus);
            Assert.Equal(-42, rxpk.Rssi);
            Assert.Equal(Uplink, Convert.ToHexString(rxpk.DataBytes));
            // A push ack is only 4 bytes: the version, the echoed token and id 01.
            Assert.Equal("02ABCD01", Convert.ToHexString(UdpFrame.CreatePushAck(2, frame.RandomToken).Serialize()));

            var stat = Convert.FromHexString("02123400AA555A0000000101").Concat(Encoding.ASCII.GetBytes("{\"stat\":{\"time\":\"2024-01-01 12:00:00 GMT\",\"rxnb\":5,\"rxok\":4,\"rxfw\":4}}")).ToArray();
            Assert.Equal(4u, Packetizer.DeserializeStatFromUdpFrame(Packetizer.DeserializeUdpFrame(stat)).Rxok);

            // Three bytes are shorter than the header, so DeserializeUdpFrame throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Packetizer.DeserializeUdpFrame(new byte[] { 2, 0xAB, 0xCD }));
        }

        [Fact]
        public void TxAckErrorStatusParses()
        {
            // The error string from the gateway maps to the enum member of the same name.
            Assert.Equal(TxpkAckErrorType.TOO_LATE, new SemtechTxAckStatus { Error = "TOO_LATE" }.ErrorStatus);
        }

        [Fact]
        public void JoinRequestAndAccept()
        {
            var appKey = Convert.FromHexString("00112233445566778899AABBCCDDEEFF");
            // A join request needs no session keys; only the app key is passed, in the fourth
            // place.
            var (join, valid) = Packetizer.DeserializeBase64Payload(Convert.ToBase64String(Convert.FromHexString("006F5ABFB0643FDE5AD7F2B6CC222E360A4776D5528B47")), null, null, appKey);
            Assert.True(valid);
            Assert.Equal(0x1234, join.MacJoinRequest.DevNonce);

            // This overload builds the join accept from the request and outputs the session keys
            // it derives, compared with fixed values next.
            var accept = Packetizer.CreatePhyPayloadPacket(join.MacJoinRequest, appKey, Convert.FromHexString("010203"), Convert.FromHexString("000013"), 0x260B1234, out var nwkSKey, out var appSKey);
            Assert.Equal("C89143D9A3146164F3352596266CDC8B", Convert.ToHexString(nwkSKey));
            Assert.Equal("86F63BBC9E34C9E8ACF44F90C0E5105C", Convert.ToHexString(appSKey));
            // The join accept serializes to 17 bytes, encrypted with the app key that is passed
            // here.
            Assert.Equal("20D7CFABD686D0FCF478DA52EE0241804B", Convert.ToHexString(Packetizer.SerializePhyPayload(accept, null, null, appKey)));
        }

        [Fact]
        public void ParsesMacCommands()
        {
            // The message type sets the direction, so the same command ids give request classes in
            // one direction and answer classes in the other; commands follow one another with no
            // separator.
            Assert.Equal(new[] { typeof(LinkAdrReq), typeof(LinkCheckRes) },
                Packetizer.ParseMacCommands(MessageType.UnconfirmedDataDown, Convert.FromHexString("0306000000020601")).Select(c => c.GetType()));
            Assert.Equal(new[] { typeof(LinkCheckReq), typeof(LinkAdrRes), typeof(DevStatusRes), typeof(RxParamSetupRes), typeof(LinkCheckReq) },
                Packetizer.ParseMacCommands(MessageType.UnconfirmedDataUp, Convert.FromHexString("02030706FF0A050702")).Select(c => c.GetType()));
            Assert.Equal(new[] { typeof(DevStatusReq), typeof(LinkAdrReq) },
                Packetizer.ParseMacCommands(MessageType.UnconfirmedDataDown, Convert.FromHexString("060350FF0001")).Select(c => c.GetType()));
            // An answer class carries the same command id as its request.
            Assert.Equal(MacCommandId.NewChannel, new NewChannelRes().Cid);
        }
    }
}
