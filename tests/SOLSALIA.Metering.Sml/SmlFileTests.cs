/*
 * Tests SML file reading and writing against fixed hex data. ResponseMessages builds an open
 * response, a get-process-parameter response holding a small tree, and a close response.
 * SmlFile.Write must turn these into ResponseFile exactly, and SmlFile.Read must give back the
 * same fields along with each message's CRC. Further tests cover streams that return one byte per
 * read, list and attention responses, a bad file CRC, escaping of the 1B1B1B1B sequence inside
 * data, a set-parameter request keeping its tree path, and MessageDataCollector splitting bare
 * messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SOLSALIA.Common.Units;
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml;
using SOLSALIA.Metering.Sml.ComplexTypes;
using SOLSALIA.Metering.Sml.Exceptions;
using SOLSALIA.Metering.Sml.Messages;
using SOLSALIA.Metering.Sml.Streams;
using Xunit;

namespace Tests.Sml
{
    public class SmlFileTests
    {
        /// <summary>
        /// Expected compact encoding of ResponseMessages: the escape and version start sequence,
        /// then the three messages, then the end sequence with its padding count and file CRC.
        /// </summary>
        private const string ResponseFile =
            "1B1B1B1B01010101760501020304620062007263010176010B445A472D424D5649455704445A470B0A01445A470001020304016201633CEA00" +
            "7605010203056200620072630501730B0A01445A470001020304720A0100010800FF000300030002730A0100010800FF0003000172730300027262016401E24001" +
            "730300037262017262037262017252FF621E01638C1000760501020306620062007263020171016332" + "1F000000001B1B1B1B1A038069";

        private static readonly byte[] ServerId = Convert.FromHexString("0A01445A470001020304");

        /// <summary>
        /// Builds a new list on every call because tests such as
        /// EscapesDataHoldingTheEscapeSequence change the messages. The tree is named by the
        /// register bytes and has two children: child 0,2 holds the value 123456 and child 0,3
        /// holds scaler -1 with unit watt-hour.
        /// </summary>
        private static List<Message> ResponseMessages()
        {
            var register = Convert.FromHexString("0100010800FF000300");
            var tree = new Tree { NameAsBytes = register };
            tree.Add(new Tree { NameAsBytes = new byte[] { 0, 2 }, Value = 123456UL });
            tree.Add(new Tree { NameAsBytes = new byte[] { 0, 3 }, Value = new CosemScalerUnit(-1, Unit.WattHour) });
            return new List<Message>
            {
                new Message
                {
                    TransactionId = Convert.FromHexString("01020304"),
                    Body = new OpenResponse { ClientId = Encoding.ASCII.GetBytes("DZG-BMVIEW"), ReqFileId = Convert.FromHexString("445A47"), ServerId = ServerId, Version = 1 },
                },
                new Message
                {
                    TransactionId = Convert.FromHexString("01020305"),
                    Body = new GetProcParameterResponse { ServerId = ServerId, TreePathAsBytes = new List<byte[]> { register, new byte[] { 0, 2 } }, Tree = tree },
                },
                new Message { TransactionId = Convert.FromHexString("01020306"), Body = new CloseResponse() },
            };
        }

        [Fact]
        public void WritesResponseFile()
        {
            // The flag true selects the compact integer form, which must match ResponseFile byte
            // for byte.
            Assert.Equal(ResponseFile, Convert.ToHexString(SmlFile.Write(ResponseMessages(), true)));

            // With false, 123456 (0x1E240) is written as a full eight-byte unsigned field behind
            // the 0x69 type-length byte. Reading that file and writing it again must give the same
            // hex.
            var wide = Convert.ToHexString(SmlFile.Write(ResponseMessages(), false));
            Assert.Contains("69000000000001E240", wide);
            Assert.Equal(wide, Convert.ToHexString(SmlFile.Write(SmlFile.Read(Convert.FromHexString(wide)), false)));
        }

        [Fact]
        public void ReadsResponseFile()
        {
            var messages = SmlFile.Read(Convert.FromHexString(ResponseFile));

            Assert.Equal(3, messages.Count);
            Assert.Equal("DZG-BMVIEW", Encoding.ASCII.GetString(messages[0].OpenResponse.ClientId));
            // Reading keeps each message's own CRC, so the CRC written in ResponseFile can be
            // checked here.
            Assert.Equal(0x3CEA, messages[0].Crc16);
            var response = messages[1].GetProcParameterResponse;
            Assert.Equal(ServerId, response.ServerId);
            Assert.Equal(2, response.TreePathAsBytes[1].Length);
            // The value read back may be a narrower integer type than the ulong that was written,
            // so it is converted before the compare.
            Assert.Equal(123456UL, Convert.ToUInt64(response.Tree.Childs[0].Value));
            var scalerUnit = Assert.IsType<CosemScalerUnit>(response.Tree.Childs[1].Value);
            Assert.Equal(-1, scalerUnit.Scaler);
            Assert.Equal(Unit.WattHour, scalerUnit.Unit);
            Assert.Equal(0x8C10, messages[1].Crc16);
            Assert.Equal(MessageBodyChoice.CloseResponse, messages[2].Type);
            Assert.Equal(0x321F, messages[2].Crc16);
        }

        [Fact]
        public void ReadsMessageFromStreamDeliveringSingleBytes()
        {
            var message = new Message();
            // Skipping the first 8 bytes, the start sequence, leaves Message.Read at the first
            // message. The single-byte stream makes sure the reader keeps reading until each field
            // is complete instead of trusting one Read call.
            message.Read(new SingleByteStream(Convert.FromHexString(ResponseFile)[8..]));
            Assert.Equal("DZG-BMVIEW", Encoding.ASCII.GetString(message.OpenResponse.ClientId));
            Assert.Equal(ServerId, message.OpenResponse.ServerId);
        }

        /// <summary>A stream that hands out at most one byte a read, as a serial line may.</summary>
        private class SingleByteStream : MemoryStream
        {
            public SingleByteStream(byte[] data) : base(data)
            {
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Limits every read to one byte, whatever count the caller asks for.
                return base.Read(buffer, offset, Math.Min(count, 1));
            }
        }

        [Fact]
        public void ReadsListResponse()
        {
            // A file with open, list and close responses. Each list entry carries a name, a
            // status, a unit, a scaler and a value.
            var messages = SmlFile.Read(Convert.FromHexString(
                "1B1B1B1B010101017602116200620072630101760101010B0A01445A47000102030401016384BF00760212620062007263070177010B0A01445A470001020304070100620AFFFF" +
                "017277070100010800FF6301A201621E52FF6401E2400177070100100700FF0101621B520052D6010101639BAD00760213620062007263020171016390440000001B1B1B1B1A0203B1"));

            var list = messages[1].GetListResponse;
            Assert.Equal(new ObisId(1, 0, 1, 8, 0, 255), list.Values[0].Name);
            Assert.Equal(0x1A2UL, list.Values[0].Status);
            Assert.Equal(Unit.WattHour, list.Values[0].Unit);
            Assert.Equal((sbyte)-1, list.Values[0].Scaler);
            Assert.Equal(123456L, Convert.ToInt64(list.Values[0].Value));
            Assert.Equal(new ObisId(1, 0, 16, 7, 0, 255), list.Values[1].Name);
            Assert.Equal(Unit.Watt, list.Values[1].Unit);
            // The second entry holds a negative reading, so a signed value must keep its sign.
            Assert.Equal(-42L, Convert.ToInt64(list.Values[1].Value));
        }

        [Fact]
        public void ReadsAttentionResponse()
        {
            // One attention response in a file. ToText maps its number to a fixed name.
            var messages = SmlFile.Read(Convert.FromHexString(
                "1B1B1B1B01010101760207620062007263FF01740B0A01445A470001020304078181C7C7FE06010163FA49001B1B1B1B1A004B89"));

            var attention = Assert.Single(messages).AttentionResponse;
            Assert.Equal((ObisId)0x8181C7C7FE06UL, attention.AttentionNo);
            Assert.Equal("GetParamError", Attention.ToText(attention.AttentionNo));
        }

        [Fact]
        public void RefusesWrongFileCrc()
        {
            var data = Convert.FromHexString(ResponseFile);
            // The last byte belongs to the file CRC in the end sequence, so flipping one of its
            // bits must make Read throw an SmlException.
            data[^1] ^= 0x01;
            Assert.ThrowsAny<SmlException>(() => SmlFile.Read(data));
        }

        [Fact]
        public void EscapesDataHoldingTheEscapeSequence()
        {
            var messages = ResponseMessages();
            // Five 1B bytes in the transaction id contain the four-byte escape sequence. The
            // writer must escape it so the file ends where it should and the id reads back
            // unchanged.
            messages[0].TransactionId = Convert.FromHexString("1B1B1B1B1B");
            var file = SmlFile.Write(messages);

            Assert.Contains("1B1B1B1B1B1B1B1B1B", Convert.ToHexString(file));
            Assert.Equal(messages[0].TransactionId, SmlFile.Read(file)[0].TransactionId);
        }

        [Fact]
        public void SetProcParameterRequestKeepsItsTreePath()
        {
            // The constructor builds the tree from the ObisId path and the short value. The
            // initializer then sets TreePathAsBytes explicitly, and that path must survive a write
            // and read.
            var request = new SetProcParameterRequest(new[] { new ObisId(1, 0, 0, 0, 9, 255) }, (short)200)
            {
                TreePathAsBytes = new List<byte[]> { Convert.FromHexString("0100000009FF000300"), new byte[] { 0, 2 } },
            };
            var message = new Message { TransactionId = new byte[] { 1 }, Body = request };

            var read = SmlFile.Read(SmlFile.Write(new List<Message> { message }))[0].SetProcParameterRequest;

            // All 9 bytes of the first path entry are kept, not just 6 OBIS group bytes.
            Assert.Equal(9, read.TreePathAsBytes[0].Length);
            Assert.Equal((short)200, Convert.ToInt16(read.Tree.Value));
        }

        [Fact]
        public void CollectorSplitsMessages()
        {
            // The messages are written one after another with no start or end sequence, so the
            // collector must find message borders on its own.
            var stream = new MemoryStream();
            foreach (var message in ResponseMessages())
            {
                message.Write(stream);
            }

            stream.Position = 0;
            var collector = new MessageDataCollector(stream);
            var types = new List<MessageBodyChoice>();
            // Read returns true while another whole message is available. GetMessageData then
            // returns only that message's bytes.
            while (collector.Read())
            {
                var message = new Message();
                message.Read(collector.GetMessageData());
                types.Add(message.Type);
            }

            Assert.Equal(new[] { MessageBodyChoice.OpenResponse, MessageBodyChoice.GetProcParameterResponse, MessageBodyChoice.CloseResponse }, types);
        }
    }
}
