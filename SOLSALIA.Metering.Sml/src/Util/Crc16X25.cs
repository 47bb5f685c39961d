namespace SOLSALIA.Metering.Sml.Util
{
    /// <summary>
    /// CRC-16/X-25 (polynomial 0x1021 reflected as 0x8408, init and final xor 0xFFFF), the checksum of
    /// SML files, SML messages and HDLC frames.
    /// </summary>
    public static class Crc16X25
    {
        /// <summary>
        /// The start value of a calculation.
        /// </summary>
        public const ushort Init = 0xFFFF;

        /// <summary>
        /// Adds one byte to a running (not yet inverted) CRC value.
        /// </summary>
        public static ushort Update(ushort crc, byte value)
        {
            // Reflected form: the byte enters the low bits and bits shift out to the right, which
            // is why the polynomial appears as 0x8408.
            crc ^= value;
            for (int i = 0; i < 8; i++)
            {
                crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
            }

            return crc;
        }

        /// <summary>
        /// Calculates the CRC-16/X-25 of the given bytes.
        /// </summary>
        public static ushort Calculate(byte[] data, int offset, int count)
        {
            ushort crc = Init;
            // With count 0 the result is 0xFFFF ^ 0xFFFF = 0. The ASCII bytes "123456789" give
            // 0x906E.
            for (int i = offset; i < offset + count; i++)
            {
                crc = Update(crc, data[i]);
            }

            return (ushort)(crc ^ 0xFFFF);
        }
    }
}
