using System.IO;
using SOLSALIA.Metering.Sml.Util;

namespace SOLSALIA.Metering.Sml.Streams
{
    /// <summary>
    /// Writes through to a stream and keeps the CRC-16/X-25 of the bytes written.
    /// </summary>
    public class CrcOutputStream : WriteOnlyStream
    {
        private ushort crc = Crc16X25.Init;

        public CrcOutputStream(Stream target)
            : base(target)
        {
        }

        /// <summary>
        /// Gets the CRC of the bytes written so far, byte-swapped: written big-endian, it gives the X-25 value low byte first, as SML sends it.
        /// </summary>
        public ushort CrcValue
        {
            get
            {
                // The final XOR with 0xFFFF completes X-25. The swap then turns 0x1234 into
                // 0x3412, which is written as 34 12.
                ushort value = (ushort)(crc ^ 0xFFFF);
                return (ushort)((value << 8) | (value >> 8));
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                // The CRC covers exactly the bytes passed through, in the order they are
                // forwarded.
                crc = Crc16X25.Update(crc, buffer[i]);
            }

            target.Write(buffer, offset, count);
        }
    }
}
