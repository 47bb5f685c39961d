using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SOLSALIA.Metering.Base;
using SOLSALIA.Metering.LMN.HDLC.Logger;

namespace SOLSALIA.Metering.LMN.HDLC
{
    /// <summary>
    /// The master of the wired LMN (BSI TR-03109-1): owns the bus stream, discovers the meters and links to them.
    /// Discovery runs with broadcast UI frames whose first information byte names the step:
    /// 01 n: meters without an address answer with 81 + ident in one of n time slots (source address 00);
    /// 02 a + ident: the meter with that ident takes address a and confirms with 82 + ident from a;
    /// 03 n: meters with an address answer the presence check with 83 + ident in slot (address mod n).
    /// The TR's own coding of these steps was not at hand: the base-meter stand-in in stubs/ answers this coding.
    /// </summary>
    public class LmnMaster : IDisposable
    {
        public const byte RegisterRequest = 0x01;
        public const byte AssignAddress = 0x02;
        public const byte PresenceRequest = 0x03;
        public const byte ResponseFlag = 0x80;
        /// <summary>
        /// The number of answer slots offered in the register step (01 n) and the presence step (03
        /// n).
        /// </summary>
        public const int RegisterSlots = 8;
        public const int PresenceSlots = 16;
        /// <summary>
        /// New addresses are handed out from here upward. 0x7F is the broadcast address and is
        /// never assigned.
        /// </summary>
        public const byte FirstDeviceAddress = 0x10;

        private readonly Stream stream;
        private readonly LoggerWrapper logger;
        private readonly HdlcFrameReader reader;

        public LmnMaster(Stream stream, LoggerWrapper logger)
        {
            this.stream = stream;
            this.logger = logger;
            var asyncStream = stream as IMeterCommStreamAsync;
            // The meter stream's own ReadAsync is used when the stream has one. Otherwise
            // Stream.ReadAsync is used.
            reader = new HdlcFrameReader(asyncStream != null ? new Func<byte[], int, int, CancellationToken, Task<int>>(asyncStream.ReadAsync) : stream.ReadAsync);
        }

        public TimeSpan FrameAckTimeout { get; set; } = TimeSpan.FromMilliseconds(1000);

        /// <summary>The length of one answer time slot of the discovery.</summary>
        public static TimeSpan SlotTime { get; } = TimeSpan.FromMilliseconds(25);

        /// <summary>
        /// Registers the meters without an address; a meter that answers the presence check at an address that is not
        /// among the known devices (dropped before, but it kept its address) is reported as found again.
        /// </summary>
        public async Task<IEnumerable<DeviceInfo>> DiscoverNewDevices(IEnumerable<DeviceInfo> known, CancellationToken token)
        {
            // Add returns false for an address that is already known or already seen. This keeps
            // known devices and repeated answers out of found.
            var used = new HashSet<byte>(known.Select(d => d.HdlcAddress));
            var found = (await CheckPresenceAsync(token)).Where(f => used.Add(f.Source))
                .Select(f => new DeviceInfo { HdlcAddress = f.Source, Ident = f.Info.Skip(1).ToArray() }).ToList();
            await SendAsync(Broadcast(RegisterRequest, RegisterSlots), token);
            // Byte arrays compare by reference, so the idents are grouped by their Base64 text.
            // This way a meter answering twice gets only one address.
            var idents = (await CollectAsync(RegisterRequest, RegisterSlots, token))
                .Select(f => f.Info.Skip(1).ToArray()).GroupBy(i => Convert.ToBase64String(i)).Select(g => g.First());
            foreach (var ident in idents)
            {
                var address = FirstDeviceAddress;
                // Example: if 0x10 and 0x11 are used, the meter gets 0x12. Reaching 0x7F means no
                // address is free, so no more meters get one.
                while (used.Contains(address) && address < HdlcFrame.BroadcastAddress)
                {
                    address++;
                }

                if (address == HdlcFrame.BroadcastAddress)
                {
                    break;
                }

                // The info bytes are 02, the new address, and then the ident.
                await SendAsync(Broadcast(AssignAddress, new[] { address }.Concat(ident).ToArray()), token);
                var confirmation = await ReceiveAsync(address, FrameAckTimeout, token);
                // The confirmation must come from the new address. The address is marked used only
                // then; otherwise it stays free for the next ident.
                if (confirmation != null && confirmation.Info.Length > 0 && confirmation.Info[0] == (AssignAddress | ResponseFlag))
                {
                    used.Add(address);
                    found.Add(new DeviceInfo { HdlcAddress = address, Ident = ident });
                }
                else
                {
                    logger?.LogInfo("No address confirmation from {0}", BitConverter.ToString(ident));
                }
            }

            return found;
        }

        /// <summary>
        /// Runs the presence check and returns the known devices that still answer it; the caller drops the others.
        /// </summary>
        public async Task<IEnumerable<DeviceInfo>> DiscoverDisconnectedDevices(IEnumerable<DeviceInfo> known, CancellationToken token)
        {
            var present = (await CheckPresenceAsync(token)).Select(f => f.Source).ToList();
            return known.Where(d => present.Contains(d.HdlcAddress)).ToList();
        }

        public HdlcClientStream CreateClient(byte address)
        {
            return new HdlcClientStream(this, address);
        }

        public void Dispose()
        {
            stream.Dispose();
        }

        internal async Task SendAsync(HdlcFrame frame, CancellationToken token)
        {
            // The source is always overwritten with the master address, whatever the caller set.
            frame.Source = HdlcFrame.MasterAddress;
            var data = frame.ToBytes();
            await stream.WriteAsync(data, 0, data.Length, token);
            stream.Flush();
        }

        /// <summary>
        /// Sends a frame to a meter and returns its answer; throws a TimeoutException when none came within the FrameAckTimeout.
        /// </summary>
        internal async Task<HdlcFrame> ExchangeAsync(HdlcFrame request, CancellationToken token)
        {
            await SendAsync(request, token);
            var answer = await ReceiveAsync(request.Destination, FrameAckTimeout, token);
            if (answer == null)
            {
                throw new TimeoutException(string.Format("No answer from HDLC address {0}", request.Destination));
            }

            return answer;
        }

        /// <summary>
        /// Receives the next frame from the given address to the master; null when none came in time.
        /// </summary>
        internal Task<HdlcFrame> ReceiveAsync(byte source, TimeSpan timeout, CancellationToken token)
        {
            return ReceiveAsync(frame => frame.Source == source, timeout, token);
        }

        private async Task<HdlcFrame> ReceiveAsync(Func<HdlcFrame, bool> wanted, TimeSpan timeout, CancellationToken token)
        {
            // The linked source lets the timeout cancel only this receive. A cancellation by the
            // caller is excluded from the catch and propagates.
            using (var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                timeoutSource.CancelAfter(timeout);
                try
                {
                    while (true)
                    {
                        var frame = await reader.ReadFrameAsync(timeoutSource.Token);
                        // Frames for other destinations, or frames that are not wanted, are read
                        // and discarded.
                        if (frame.Destination == HdlcFrame.MasterAddress && wanted(frame))
                        {
                            return frame;
                        }
                    }
                }
                catch (OperationCanceledException) when (!token.IsCancellationRequested)
                {
                    return null;
                }
            }
        }

        private static HdlcFrame Broadcast(byte step, params byte[] data)
        {
            // The step byte comes first in the info, followed by the data.
            return new HdlcFrame { Destination = HdlcFrame.BroadcastAddress, Control = HdlcFrame.Ui, Info = new[] { step }.Concat(data).ToArray() };
        }

        private async Task<List<HdlcFrame>> CheckPresenceAsync(CancellationToken token)
        {
            await SendAsync(Broadcast(PresenceRequest, PresenceSlots), token);
            return await CollectAsync(PresenceRequest, PresenceSlots, token);
        }

        private async Task<List<HdlcFrame>> CollectAsync(byte step, int slots, CancellationToken token)
        {
            var frames = new List<HdlcFrame>();
            // The window is (slots + 4) slot times. Example: 8 register slots give 12 × 25 ms =
            // 300 ms, and 16 presence slots give 500 ms.
            var end = DateTime.UtcNow + SlotTime * (slots + 4);
            TimeSpan remaining;
            HdlcFrame frame;
            // Each receive gets only the time left in the window. A receive that times out ends
            // the collection. Only UI answers with step | 0x80 and at least one more byte count.
            while ((remaining = end - DateTime.UtcNow) > TimeSpan.Zero && (frame = await ReceiveAsync(
                f => f.Control == HdlcFrame.Ui && f.Info.Length > 1 && f.Info[0] == (step | ResponseFlag), remaining, token)) != null)
            {
                frames.Add(frame);
            }

            return frames;
        }
    }
}
