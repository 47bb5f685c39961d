/*
 * Drives a PushChannel through its request and response handshake by hand, then feeds the data
 * blocks it produced to a PushTarget. The channel is pulled with NextMessage and moves on only
 * through the On...Response calls. A null from NextMessage means it is waiting for a response or
 * has finished. The completion callback gets one bool per transfer: true after a successful
 * transfer is closed, false after a refusal.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using SOLSALIA.Metering.Ipt.Client;
using SOLSALIA.Metering.Ipt.Common.Messages;
using Xunit;

namespace Tests.Ipt
{
    public class PushChannelTests
    {
        /// <summary>
        /// One acknowledgement instance is reused for every block.
        /// </summary>
        private static readonly PushDataTransferResponse Success = new PushDataTransferResponse { Response = PushDataTransferResponseTag.Success };

        private static PushChannelOpenResponse OpenResponse(PushChannelOpenResponseTag response)
        {
            // MaxPacketSize 8 sets the block split in the first test, so 20 bytes become 8 + 8 +
            // 4. ChannelNumber and DataSourceId are checked again in later requests.
            return new PushChannelOpenResponse { Response = response, ChannelNumber = 7, DataSourceId = 0x1234, MaxPacketSize = 8 };
        }

        [Fact]
        public void PushesBlocksAndTargetReassemblesThem()
        {
            var results = new List<bool>();
            var channel = new PushChannel("target1", new MemoryStream(Encoding.ASCII.GetBytes("0123456789ABCDEFGHIJ")), results.Add);

            var open = Assert.IsType<PushChannelOpenRequest>(channel.NextMessage());
            Assert.Equal("target1", open.TargetName);
            Assert.Equal(60, open.Timeout);
            // Until the open response arrives, the channel sends nothing more.
            Assert.Null(channel.NextMessage());
            Assert.True(channel.OnPushChannelOpenResponse(OpenResponse(PushChannelOpenResponseTag.Success)));

            var blocks = new List<PushDataTransferRequest>();
            // Three rounds are needed because 20 bytes at 8 per block make three blocks, and each
            // block is released only after the previous one is acknowledged.
            for (int i = 0; i < 3; i++)
            {
                blocks.Add(Assert.IsType<PushDataTransferRequest>(channel.NextMessage()));
                channel.OnPushDataTransferResponse(Success);
            }

            Assert.Equal(new[] { "01234567", "89ABCDEF", "GHIJ" }, blocks.ConvertAll(b => Encoding.ASCII.GetString(b.DataBlock)));
            // The first block is flagged Syn, the last one Fin, and the middle one carries no
            // flag.
            Assert.Equal(new[] { PushDataTransferStatus.Syn, (PushDataTransferStatus)0, PushDataTransferStatus.Fin }, blocks.ConvertAll(b => b.Status));
            Assert.All(blocks, b => Assert.Equal(0x1234u, b.DataSourceId));
            Assert.Equal(7u, Assert.IsType<PushChannelCloseRequest>(channel.NextMessage()).ChannelNumber);
            // The last acknowledgement does not raise the callback; only the close response does.
            Assert.Empty(results);
            channel.OnPushChannelCloseResponse(new PushChannelCloseResponse());
            Assert.Equal(new[] { true }, results);
            Assert.Null(channel.NextMessage());

            string receivedTarget = null;
            byte[] received = null;
            var target = new PushTarget("target1", (name, data) => { receivedTarget = name; received = data.ToArray(); });
            // The target reports only after the Fin block, and then hands the target name and the
            // whole reassembled buffer to its callback.
            blocks.ForEach(b => target.OnPushDataTransferRequest(b));
            Assert.Equal("target1", receivedTarget);
            Assert.Equal("0123456789ABCDEFGHIJ", Encoding.ASCII.GetString(received));
        }

        [Fact]
        public void RefusalsReportFailure()
        {
            var results = new List<bool>();
            // Only the length of the stream matters here, not its content.
            var refusedOpen = new PushChannel("target1", new MemoryStream(new byte[20]), results.Add);
            refusedOpen.NextMessage();
            // A refused open returns false and ends the channel without a close request. It
            // reports failure at once.
            Assert.False(refusedOpen.OnPushChannelOpenResponse(OpenResponse(PushChannelOpenResponseTag.ErrorTargetUndefined)));
            Assert.Null(refusedOpen.NextMessage());
            Assert.Equal(new[] { false }, results);

            results.Clear();
            var refusedBlock = new PushChannel("target1", new MemoryStream(new byte[20]), results.Add);
            refusedBlock.NextMessage();
            refusedBlock.OnPushChannelOpenResponse(OpenResponse(PushChannelOpenResponseTag.Success));
            refusedBlock.NextMessage();
            // A failed block response still leads to a close request, and failure is reported
            // after the close response.
            refusedBlock.OnPushDataTransferResponse(new PushDataTransferResponse { Response = PushDataTransferResponseTag.ErrorTargetConnectionBroken });
            Assert.IsType<PushChannelCloseRequest>(refusedBlock.NextMessage());
            refusedBlock.OnPushChannelCloseResponse(new PushChannelCloseResponse());
            Assert.Equal(new[] { false }, results);
        }
    }
}
