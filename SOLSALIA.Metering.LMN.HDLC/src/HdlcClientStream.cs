/*
 * Carries a byte stream to one meter address over the master's shared link, with each frame sent
 * through the master's ExchangeAsync as a request and answer pair. OpenAsync must succeed first,
 * because it resets the sequence counters and buffers that WriteAsync and PollAsync share. Writes
 * go out as information frames of at most MaxInfoLength bytes, each confirmed before the next;
 * reads poll, gather segments and move each finished message into a read buffer.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SOLSALIA.Metering.LMN.HDLC
{
    /// <summary>
    /// One HDLC connection of the LMN master to one meter address: opened with SNRM/UA, closed with DISC/UA.
    /// A write is sent as I-frames (N(S)/N(R), segmented), each acknowledged by an RR; a read polls the meter
    /// with RR and reassembles its I-frames up to the last segment.
    /// </summary>
    public class HdlcClientStream : Stream
    {
        private readonly LmnMaster master;
        /// <summary>
        /// Holds completed messages: Position is how far callers have read, and Length is where the
        /// next message is appended.
        /// </summary>
        private readonly MemoryStream pending = new MemoryStream();
        /// <summary>
        /// Holds the segments of the message still arriving, and is replaced once its last segment
        /// has moved into pending.
        /// </summary>
        private MemoryStream message = new MemoryStream();
        /// <summary>
        /// Holds N(S) of the next I-frame sent and N(R) expected from the meter, both kept in 0..7.
        /// </summary>
        private int sendSequence;
        private int receiveSequence;

        public HdlcClientStream(LmnMaster master, byte address)
        {
            this.master = master;
            Address = address;
        }

        public byte Address { get; }

        public bool IsOpen { get; private set; }

        /// <summary>Received data is waiting to be read.</summary>
        public bool DataAvailable => pending.Position < pending.Length;

        /// <summary>The pause between two polls while the meter has no data.</summary>
        public TimeSpan PollInterval { get; set; } = TimeSpan.FromMilliseconds(20);

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override bool CanTimeout => true;

        public override int ReadTimeout { get; set; } = 30000;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public async Task OpenAsync(CancellationToken token)
        {
            var answer = await master.ExchangeAsync(new HdlcFrame { Destination = Address, Control = HdlcFrame.Snrm }, token);
            if (answer.Control != HdlcFrame.Ua)
            {
                throw new IOException(string.Format("HDLC address {0} refused the connection", Address));
            }

            // The counters and buffers are reset only after a UA answer; a refusal throws first
            // and leaves them as they were.
            sendSequence = 0;
            receiveSequence = 0;
            pending.SetLength(0);
            message = new MemoryStream();
            IsOpen = true;
        }

        public async Task CloseAsync(CancellationToken token)
        {
            // The stream is marked closed before the DISC exchange, so a timeout there still
            // leaves it closed.
            IsOpen = false;
            await master.ExchangeAsync(new HdlcFrame { Destination = Address, Control = HdlcFrame.Disc }, token);
        }

        public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token)
        {
            // For example, a count of 300 gives segments of 128, 128 and 44 bytes, and only the
            // last has Segmented false, since 256 + 128 is not below 300. A count of 0 sends
            // nothing.
            for (int position = 0; position < count; position += HdlcFrame.MaxInfoLength)
            {
                var frame = new HdlcFrame
                {
                    Destination = Address,
                    Control = HdlcFrame.InformationControl(sendSequence, receiveSequence),
                    Segmented = position + HdlcFrame.MaxInfoLength < count,
                    Info = buffer.Skip(offset + position).Take(Math.Min(HdlcFrame.MaxInfoLength, count - position)).ToArray(),
                };
                var answer = await master.ExchangeAsync(frame, token);
                // The answer must be an RR whose N(R) is one past the N(S) just sent, so 7 expects
                // 0; otherwise the write stops and segments sent earlier stay sent.
                if (!answer.IsReceiveReady || answer.ReceiveSequence != ((sendSequence + 1) & 7))
                {
                    throw new IOException(string.Format("HDLC address {0} did not acknowledge a frame", Address));
                }

                sendSequence = (sendSequence + 1) & 7;
            }
        }

        /// <summary>
        /// Reads received data, polling the meter until some came; a null buffer polls the link once.
        /// </summary>
        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token)
        {
            // Even with no room to read into, one poll still moves any arriving segment into
            // pending.
            if (buffer == null || count == 0)
            {
                await PollAsync(token);
                return 0;
            }

            // Once everything has been read, pending is emptied so it does not grow across
            // messages.
            if (pending.Position == pending.Length)
            {
                pending.SetLength(0);
            }

            // A poll that got an I-frame is repeated at once, and only a poll with no data waits
            // PollInterval.
            while (pending.Position == pending.Length)
            {
                if (!await PollAsync(token))
                {
                    await Task.Delay(PollInterval, token);
                }
            }

            // At most count bytes are returned, and the rest stays in pending for the next call.
            return pending.Read(buffer, offset, count);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // A cancellation after ReadTimeout milliseconds surfaces as OperationCanceledException
            // and is turned into a TimeoutException.
            using (var timeout = new CancellationTokenSource(ReadTimeout))
            {
                try
                {
                    return ReadAsync(buffer, offset, count, timeout.Token).GetAwaiter().GetResult();
                }
                catch (OperationCanceledException)
                {
                    throw new TimeoutException("HDLC read timeout");
                }
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            WriteAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Polls the meter once; true when it sent a segment.
        /// </summary>
        private async Task<bool> PollAsync(CancellationToken token)
        {
            var answer = await master.ExchangeAsync(new HdlcFrame { Destination = Address, Control = HdlcFrame.ReceiveReadyControl(receiveSequence) }, token);
            if (!answer.IsInformation)
            {
                // A DM answer marks the stream closed, and any other non-information answer means
                // the meter had nothing to send.
                if (answer.Control == HdlcFrame.Dm)
                {
                    IsOpen = false;
                    throw new IOException(string.Format("HDLC address {0} is disconnected", Address));
                }

                return false;
            }

            // An I-frame with an unexpected N(S) is not stored and receiveSequence stays the same,
            // yet the method still returns true.
            if (answer.SendSequence == receiveSequence)
            {
                receiveSequence = (receiveSequence + 1) & 7;
                message.Write(answer.Info, 0, answer.Info.Length);
                if (!answer.Segmented)
                {
                    // The message is appended at the end and the read position is restored, so
                    // unread bytes are kept.
                    var position = pending.Position;
                    pending.Seek(0, SeekOrigin.End);
                    message.WriteTo(pending);
                    pending.Position = position;
                    message = new MemoryStream();
                }
            }

            return true;
        }
    }
}
