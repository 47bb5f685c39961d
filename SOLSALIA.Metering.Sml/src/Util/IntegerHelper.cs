using SOLSALIA.Metering.Sml;

namespace SOLSALIA.Metering.Sml.Util
{
    /// <summary>
    /// Provides methods for handling integer values.
    /// </summary>
    public static class IntegerHelper
    {
        /// <summary>
        /// Converts the bytes to an unsigned 16 bit integer.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static ushort ToUShort(byte[] source, int length)
        {
            // Big-endian: source[0] is the most significant byte. With length above 2 the leading
            // bytes shift out; with length 0 the result is 0.
            ushort ret = 0;
            for (int i = 0; i < length; i++)
            {
                ret <<= 8;
                ret |= source[i];
            }

            return ret;
        }

        /// <summary>
        /// Converts the bytes to a signed 16 bit integer.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static short ToShort(byte[] source, int length)
        {
            // Prefilling with ones when bit 7 of source[0] is set sign-extends short input, so the
            // single byte 0xFE reads as -2. source[0] is read even when length is 0, so an empty
            // array throws.
            ushort ret = (ushort)(((source[0] & 0x80) == 0) ? 0x0 : 0xFFFF);
            for (int i = 0; i < length; i++)
            {
                ret <<= 8;
                ret |= source[i];
            }

            return (short)ret;
        }

        /// <summary>
        /// Converts the bytes as an unsigned integer.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static uint ToUInt(byte[] source, int length)
        {
            // Big-endian like ToUShort; with length above 4 only the last four bytes remain.
            uint ret = 0;
            for (int i = 0; i < length; i++)
            {
                ret <<= 8;
                ret |= source[i];
            }

            return ret;
        }

        /// <summary>
        /// Converts the bytes as a signed integer.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static int ToInt(byte[] source, int length)
        {
            // Sign-extends like ToShort: the bytes 0xFF 0x38 read as -200.
            uint ret = (uint)(((source[0] & 0x80) == 0) ? 0x0 : 0xFFFFFFFF);
            for (int i = 0; i < length; i++)
            {
                ret <<= 8;
                ret |= source[i];
            }

            return (int)ret;
        }

        /// <summary>
        /// Converts the bytes as an unsigned integer.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static ulong ToULong(byte[] source, int length)
        {
            // Big-endian; with length above 8 only the last eight bytes remain.
            ulong ret = 0;
            for (int i = 0; i < length; i++)
            {
                ret <<= 8;
                ret |= source[i];
            }

            return ret;
        }

        /// <summary>
        /// Converts the bytes as a signed integer.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static long ToLong(byte[] source, int length)
        {
            // Sign-extends from bit 7 of source[0], like ToShort.
            ulong ret = (ulong)(((source[0] & 0x80) == 0) ? 0x0 : 0xFFFFFFFFFFFFFFFF);
            for (int i = 0; i < length; i++)
            {
                ret <<= 8;
                ret |= source[i];
            }

            return (long)ret;
        }

        /// <summary>
        /// Gets the count  of bytes needed to store the value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int GetDataByteCount(ushort value)
        {
            // Zero still takes one byte.
            if ((value & 0xff00) != 0)
            {
                return 2;
            }

            return 1;
        }

        /// <summary>
        /// Gets the count  of bytes needed to store the value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int GetDataByteCount(short value)
        {
            // Values -128 to -1 fit one byte, since their high byte is all ones and bit 7 of the
            // low byte carries the sign. Any other value outside 0 to 127 takes two: 128 needs 00
            // 80, -129 needs FF 7F.
            if (((value & 0xFF00) == 0xFF00) && ((value & 0x80) == 0x80))
            {
                return 1;
            }
            else if ((value & 0xff80) != 0)
            {
                return 2;
            }

            return 1;
        }

        /// <summary>
        /// Gets the count  of bytes needed to store the value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int GetDataByteCount(uint value)
        {
            // Returns the position of the highest nonzero byte, scanning from the top; 0 still
            // takes one byte. Example: 0x00012345 gives 3.
            uint mask = 0xFF000000;
            for (int i = 4; i > 0; i--)
            {
                if ((value & mask) != 0)
                {
                    return i;
                }

                mask >>= 8;
            }

            return 1;
        }

        /// <summary>
        /// Gets the count  of bytes needed to store the value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int GetDataByteCount(int value)
        {
            // A positive value whose top used byte has bit 7 set gets one extra 00 byte so it does
            // not read back as negative: 128 gives 2 (00 80), 127 gives 1. The result never
            // exceeds 4, since a positive int never has bit 31 set.
            uint mask = 0xFF000000;
            uint mask2 = 0x80000000;
            if (value >= 0)
            {
                for (int i = 4; i > 0; i--)
                {
                    if ((value & mask) != 0)
                    {
                        if ((value & mask2) == mask2)
                        {
                            return i + 1;
                        }

                        return i;
                    }

                    mask >>= 8;
                    mask2 >>= 8;
                }
            }
            else
            {
                // For negative values, leading 0xFF bytes are dropped while the next byte still
                // shows the sign: -128 gives 1 (80), -129 gives 2 (FF 7F).
                for (int i = 4; i > 0; i--)
                {
                    if ((value & mask) != mask)
                    {
                        if ((value & mask2) == mask2)
                        {
                            return i;
                        }

                        return i + 1;
                    }

                    mask >>= 8;
                    mask2 >>= 8;
                }
            }

            // Reached for 0 and -1, which both fit one byte.
            return 1;
        }

        /// <summary>
        /// Gets the count  of bytes needed to store the value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int GetDataByteCount(ulong value)
        {
            // Same scan as the uint overload, over eight bytes.
            ulong mask = 0xFF00000000000000;
            for (int i = 8; i > 0; i--)
            {
                if ((value & mask) != 0)
                {
                    return i;
                }

                mask >>= 8;
            }

            return 1;
        }

        /// <summary>
        /// Gets the count  of bytes needed to store the value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int GetDataByteCount(long value)
        {
            // Same rules as the int overload, over eight bytes; the result never exceeds 8,
            // because the extra sign byte can only be needed below the top byte.
            ulong mask = 0xFF00000000000000;
            ulong mask2 = 0x8000000000000000;
            if (value >= 0)
            {
                for (int i = 8; i > 0; i--)
                {
                    if ((value & (long)mask) != 0)
                    {
                        if ((value & (long)mask2) == (long)mask2)
                        {
                            return i + 1;
                        }

                        return i;
                    }

                    mask >>= 8;
                    mask2 >>= 8;
                }
            }
            else
            {
                for (int i = 8; i > 0; i--)
                {
                    if ((value & (long)mask) != (long)mask)
                    {
                        if ((value & (long)mask2) == (long)mask2)
                        {
                            return i;
                        }

                        return i + 1;
                    }

                    mask >>= 8;
                    mask2 >>= 8;
                }
            }

            return 1;
        }

        /// <summary>
        /// Converts the given value to the bytes.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="destination"></param>
        /// <param name="length"></param>
        public static void ToBytes(ushort value, byte[] destination, int length)
        {
            // Writes destination[length - 1] down to destination[1], big-endian, and never touches
            // destination[0], so only length - 1 value bytes go out and higher bytes are dropped.
            // Example: 0x1234 with length 3 gives destination[1] = 0x12 and destination[2] = 0x34.
            // The To* readers above start at index 0 instead.
            for (int i = (length - 1); i > 0; i--)
            {
                destination[i] = (byte)value;
                value >>= 8;
            }
        }

        /// <summary>
        /// Converts the given value to the bytes.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="destination"></param>
        /// <param name="length"></param>
        public static void ToBytes(short value, byte[] destination, int length)
        {
            // The cast keeps the two's-complement bits, so -2 with length 3 writes FF FE.
            ToBytes((ushort)value, destination, length);
        }

        /// <summary>
        /// Converts the given value to the bytes.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="destination"></param>
        /// <param name="length"></param>
        public static void ToBytes(uint value, byte[] destination, int length)
        {
            // Same layout as the ushort overload: index 0 is left to the caller.
            for (int i = (length - 1); i > 0; i--)
            {
                destination[i] = (byte)value;
                value >>= 8;
            }
        }

        /// <summary>
        /// Converts the given value to the bytes.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="destination"></param>
        /// <param name="length"></param>
        public static void ToBytes(int value, byte[] destination, int length)
        {
            ToBytes((uint)value, destination, length);
        }

        /// <summary>
        /// Converts the given value to the bytes.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="destination"></param>
        /// <param name="length"></param>
        public static void ToBytes(ulong value, byte[] destination, int length)
        {
            // Same layout as the ushort overload: index 0 is left to the caller.
            for (int i = (length - 1); i > 0; i--)
            {
                destination[i] = (byte)value;
                value >>= 8;
            }
        }

        /// <summary>
        /// Converts the given value to the bytes.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="destination"></param>
        /// <param name="length"></param>
        public static void ToBytes(long value, byte[] destination, int length)
        {
            ToBytes((ulong)value, destination, length);
        }
    }
}
