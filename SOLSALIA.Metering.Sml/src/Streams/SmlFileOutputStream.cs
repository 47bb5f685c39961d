using System.IO;
using SOLSALIA.Metering.Sml.Util;

namespace SOLSALIA.Metering.Sml.Streams
{
    /// <summary>
    /// Writes an SML file (transport version 1): the start escape, the escaped data, the padding, the end escape and the file CRC.
    /// </summary>
    public class SmlFileOutputStream : WriteOnlyStream
    {
        private const byte Escape = 0x1B;

        private readonly CrcOutputStream output;

        /// <summary>
        /// Counts consecutive 1B payload bytes. After four, a second escape is inserted, which the
        /// reader folds back into four literal bytes.
        /// </summary>
        private int escapeCount;

        /// <summary>
        /// Counts every raw byte written, including the start sequence and inserted escapes. The
        /// padding is computed from this.
        /// </summary>
        private long length;

        public SmlFileOutputStream(Stream target)
            : base(target)
        {
            output = new CrcOutputStream(target);
        }

        /// <summary>
        /// Writes the start escape sequence.
        /// </summary>
        public void BeginFile()
        {
            WriteRaw(new byte[] { Escape, Escape, Escape, Escape, 0x01, 0x01, 0x01, 0x01 });
        }

        /// <summary>
        /// Writes the padding, the end escape sequence and the CRC.
        /// </summary>
        public void EndFile()
        {
            // Pads the raw length up to a multiple of four; a length of 13 gives 3 padding bytes.
            byte padding = (byte)((4 - (length % 4)) % 4);
            WriteRaw(new byte[padding]);
            // The end escape and the padding count still pass through the CRC stream.
            WriteRaw(new byte[] { Escape, Escape, Escape, Escape, 0x1A, padding });
            ushort crc = output.CrcValue;
            // Written straight to the target so that the CRC bytes are not part of their own CRC.
            // CrcValue is byte-swapped, so high byte first here sends the X-25 value low byte
            // first.
            target.Write(new[] { (byte)(crc >> 8), (byte)crc }, 0, 2);
            target.Flush();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                // The byte is written before counting, so the inserted escape follows the fourth
                // 1B.
                WriteRaw(new[] { buffer[i] });
                escapeCount = buffer[i] == Escape ? escapeCount + 1 : 0;
                if (escapeCount == 4)
                {
                    WriteRaw(new byte[] { Escape, Escape, Escape, Escape });
                    escapeCount = 0;
                }
            }
        }

        /// <summary>
        /// Bypasses escaping and leaves escapeCount untouched. BeginFile and EndFile use it for the
        /// sequences that must not be escaped.
        /// </summary>
        private void WriteRaw(byte[] data)
        {
            output.Write(data, 0, data.Length);
            length += data.Length;
        }
    }
}
