/*
 * Turns one SML transport version 1 file held in a MemoryStream into a read-only stream of its
 * payload. The constructor does all the work up front: it copies the source buffer, searches from
 * the source position for the start escape, unescapes up to the end escape, checks the CRC and
 * cuts the padding. The unescaped bytes go into the private MemoryStream data. After that, Read,
 * Length, Position and EndOfFile all use that buffer, and seeking, setting and writing throw.
 */
using System;
using System.IO;
using SOLSALIA.Metering.Sml.Exceptions;
using SOLSALIA.Metering.Sml.Util;

namespace SOLSALIA.Metering.Sml.Streams
{
    /// <summary>
    /// Reads the data of an SML file (transport version 1): finds the start escape, undoes the escaping,
    /// stops at the end escape, drops the padding and checks the file CRC.
    /// </summary>
    public class SmlFileInputStream : Stream
    {
        /// <summary>
        /// Holds the unescaped payload; the constructor fills it once and nothing writes to it
        /// afterwards.
        /// </summary>
        private readonly MemoryStream data = new MemoryStream();

        public SmlFileInputStream(MemoryStream source, bool checkCrc)
        {
            // ToArray copies the whole buffer whatever the source position, so indexes into raw
            // are absolute and the search is told where to begin.
            byte[] raw = source.ToArray();
            int start = FindStart(raw, (int)source.Position);
            // Skips the 8-byte start escape so the loop starts at the first file byte after it.
            int i = start + 8;
            while (true)
            {
                // A step may look up to 8 bytes ahead (two escape groups, or 1B1B1B1B 1A plus
                // padding count and two CRC bytes), so a file cut off before a complete end
                // sequence throws here instead of indexing past raw.
                if (i + 8 > raw.Length)
                {
                    throw new UnexpectedEndOfSmlStream();
                }

                // Two escape groups in a row stand for four 0x1B data bytes: eight 1B bytes in the
                // file give four in data, and i moves past both groups.
                if (IsEscape(raw, i) && IsEscape(raw, i + 4))
                {
                    data.Write(raw, i, 4);
                    i += 8;
                }
                else if (IsEscape(raw, i) && raw[i + 4] == 0x1A)
                {
                    // i is left on the end escape: raw[i + 5] holds the padding count and raw[i +
                    // 6], raw[i + 7] the CRC.
                    break;
                }
                else
                {
                    // Any other byte, a lone 0x1B included, is copied as it stands.
                    data.WriteByte(raw[i++]);
                }
            }

            int padding = raw[i + 5];
            if (checkCrc)
            {
                // The CRC covers the start escape through the padding count, i + 6 - start bytes,
                // and the file holds it low byte first.
                ushort crc = Crc16X25.Calculate(raw, start, i + 6 - start);
                if (raw[i + 6] != (byte)crc || raw[i + 7] != (byte)(crc >> 8))
                {
                    throw new SmlException("Invalid SML file CRC");
                }
            }

            // The padding zeros were copied into data like payload, so cutting them off restores
            // the payload length: 5 payload bytes plus 3 padding give 8 - 3 = 5. Math.Max keeps
            // the length at zero or more when the padding count is larger than the data.
            data.SetLength(Math.Max(0, data.Length - padding));
            // Rewinds so the first Read returns the first payload byte.
            data.Position = 0;
        }

        /// <summary>
        /// Gets whether all data of the file was read.
        /// </summary>
        public bool EndOfFile => data.Position >= data.Length;

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => data.Length;

        public override long Position
        {
            get => data.Position;
            set => throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return data.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        private static bool IsEscape(byte[] raw, int index)
        {
            return raw[index] == 0x1B && raw[index + 1] == 0x1B && raw[index + 2] == 0x1B && raw[index + 3] == 0x1B;
        }

        private static int FindStart(byte[] raw, int offset)
        {
            // Tests every offset, not only multiples of 4; i + 8 <= raw.Length keeps the 8-byte
            // compare inside the array.
            for (int i = offset; i + 8 <= raw.Length; i++)
            {
                if (IsEscape(raw, i) && raw[i + 4] == 0x01 && raw[i + 5] == 0x01 && raw[i + 6] == 0x01 && raw[i + 7] == 0x01)
                {
                    return i;
                }
            }

            throw new SmlException("No SML start escape sequence found");
        }
    }
}
