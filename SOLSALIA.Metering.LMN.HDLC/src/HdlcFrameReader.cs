/*
 * Splits the bytes from the read delegate into HDLC frames, reading up to 512 more bytes only when
 * the bytes already held contain no complete frame.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SOLSALIA.Metering.LMN.HDLC
{
    /// <summary>
    /// Finds HDLC frames in a byte stream; bytes of an unfinished frame are kept across cancelled reads.
    /// </summary>
    public class HdlcFrameReader
    {
        private readonly Func<byte[], int, int, CancellationToken, Task<int>> read;
        private readonly List<byte> received = new List<byte>();
        private readonly byte[] buffer = new byte[512];

        public HdlcFrameReader(Func<byte[], int, int, CancellationToken, Task<int>> read)
        {
            this.read = read;
        }

        /// <summary>
        /// Reads the next undamaged frame.
        /// </summary>
        public async Task<HdlcFrame> ReadFrameAsync(CancellationToken token)
        {
            while (true)
            {
                var frame = TakeFrame();
                if (frame != null)
                {
                    return frame;
                }

                var count = await read(buffer, 0, buffer.Length, token);
                // A read that returns no bytes ends this reader with an EndOfStreamException.
                if (count <= 0)
                {
                    throw new System.IO.EndOfStreamException();
                }

                for (int i = 0; i < count; i++)
                {
                    received.Add(buffer[i]);
                }
            }
        }

        private HdlcFrame TakeFrame()
        {
            while (true)
            {
                var start = received.IndexOf(HdlcFrame.Flag);
                // Runs of flags are skipped, so start becomes the last flag before the frame
                // content.
                while (start >= 0 && start + 1 < received.Count && received[start + 1] == HdlcFrame.Flag)
                {
                    start++;
                }

                // With no flag at all, every byte held is discarded; with fewer than two bytes
                // after the flag, the method waits for more.
                if (start < 0 || start + 3 > received.Count)
                {
                    if (start < 0)
                    {
                        received.Clear();
                    }

                    return null;
                }

                var length = ((received[start + 1] & 0x07) << 8) | received[start + 2];
                // A wrong format type or a length below 7 is a false start, so bytes through this
                // flag are dropped and the scan repeats.
                if ((received[start + 1] & 0xF0) != 0xA0 || length < 7)
                {
                    received.RemoveRange(0, start + 1);
                    continue;
                }

                // The length counts the bytes from format to FCS, so with start 0 and length 7 the
                // closing flag sits at index 8 and 9 bytes are needed.
                if (start + length + 2 > received.Count)
                {
                    return null;
                }

                var content = received.GetRange(start + 1, length).ToArray();
                var frame = received[start + length + 1] == HdlcFrame.Flag ? HdlcFrame.Parse(content) : null;
                // A good frame is removed through its closing flag, but a damaged one only through
                // its opening flag, so a later flag can start a frame.
                received.RemoveRange(0, frame != null ? start + length + 2 : start + 1);
                if (frame != null)
                {
                    return frame;
                }
            }
        }
    }
}
