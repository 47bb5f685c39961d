using System.Collections.Generic;

namespace SOLSALIA.Common.Utils
{
    /// <summary>
    /// Conversion of packed BCD numbers (two digits a byte, the high nibble the higher digit).
    /// </summary>
    public static class BcdConversion
    {
        /// <summary>
        /// Reads a BCD number; with <paramref name="msbFirst"/> false the first byte holds the lowest two digits (78 56 34 12 is 12345678).
        /// </summary>
        public static uint BcdToUInt(IList<byte> data, int offset, int length, bool msbFirst = false)
        {
            return (uint)BcdToLong(data, offset, length, msbFirst);
        }

        /// <summary>
        /// Reads a BCD number; with <paramref name="msbFirst"/> false the first byte holds the lowest two digits.
        /// </summary>
        public static long BcdToLong(IList<byte> data, int offset, int length, bool msbFirst)
        {
            long value = 0;
            for (int i = 0; i < length; i++)
            {
                // Each byte adds two decimal digits, so the running value moves up by 100; with
                // msbFirst false the index walks from the last byte back to offset.
                value = value * 100 + BcdToInt(data[msbFirst ? offset + i : offset + length - 1 - i]);
            }

            return value;
        }

        /// <summary>
        /// Converts one BCD byte (two digits).
        /// </summary>
        public static int BcdToInt(byte value)
        {
            // 0x47 gives 4 * 10 + 7 = 47.
            return (value >> 4) * 10 + (value & 0x0F);
        }

        /// <summary>
        /// Converts a value to BCD with the given count of digits, the most significant byte first.
        /// </summary>
        public static byte[] ToBcd(ulong value, int digits)
        {
            // Odd digit counts round up to whole bytes: 5 digits take 3 bytes, with the top nibble
            // left 0.
            var result = new byte[(digits + 1) / 2];
            for (int i = result.Length - 1; i >= 0; i--)
            {
                // Filled from the last byte backwards, so 1234 with 4 digits gives 0x12 0x34;
                // higher digits that do not fit are dropped.
                result[i] = ToBcdByte((byte)(value % 100));
                value /= 100;
            }

            return result;
        }

        /// <summary>
        /// Converts a value of 0..99 to one BCD byte.
        /// </summary>
        public static byte ToBcdByte(byte value)
        {
            return (byte)(((value / 10) << 4) | (value % 10));
        }
    }
}
