/*
 * Parses one M-Bus data record from a byte list and decodes its payload. Parse reads the DIF, then
 * the VIF, then either a fixed byte count given by the DIF's TypeLength or a variable-length field
 * whose leading byte sets both kind and length. Type prefers the variable-length kind over the DIF
 * type. GetDataAsLong, and through it GetDataAsDateTime, branch on Type, so Parse must run before
 * any getter. Getters return 0, null or an empty string when no data was read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SOLSALIA.Common.Utils;

namespace SOLSALIA.Metering.MBus
{
    /// <summary>
    /// Represents a M-Bus payload variable data block.
    /// </summary>
    public class VariableDataBlock
    {
        /// <summary>
        /// Holds the data information field.
        /// </summary>
        private readonly DataInfoField dataInfoField = new DataInfoField();

        /// <summary>
        /// Holds the value information field.
        /// </summary>
        private readonly ValueInfoField valueInfoField = new ValueInfoField();

        /// <summary>
        /// States whether numbers are in LSB byte order or not.
        /// </summary>
        private readonly bool lsbFirst;

        /// <summary>
        /// Holds the type of variable length data.
        /// </summary>
        private VariableLengthType variableLengthType;

        /// <summary>
        /// Holds the data of the variable data block.
        /// </summary>
        private byte[] data;

        /// <summary>
        /// lsbFirst is used only when BCD digits are combined in GetDataAsLong; binary integers are
        /// always read low byte first.
        /// </summary>
        public VariableDataBlock(bool lsbFirst = true)
        {
            this.lsbFirst = lsbFirst;
        }

        public DataInfoField DataInfoField
        {
            get { return dataInfoField; }
        }

        public ValueInfoField ValueInfoField
        {
            get { return valueInfoField; }
        }

        /// <summary>
        /// A variable-length kind set by ReadVariableData wins. Otherwise the DIF type decides, and
        /// types not listed, such as NoData and SpecialFunctions, give Unknown.
        /// </summary>
        public BaseType Type
        {
            get
            {
                switch (variableLengthType)
                {
                    case VariableLengthType.AsciiString:
                        return BaseType.String;
                    case VariableLengthType.PositiveBcd:
                    case VariableLengthType.NegativBcd:
                    case VariableLengthType.BinaryNumber:
                        return BaseType.Integer;
                    case VariableLengthType.FloatingPointNumber:
                        return BaseType.Float;
                }
                switch (dataInfoField.TypeLength)
                {
                    case TypeLength.Integer8:
                    case TypeLength.Integer16:
                    case TypeLength.Integer24:
                    case TypeLength.Integer32:
                    case TypeLength.Integer48:
                    case TypeLength.Integer64:
                    case TypeLength.Bcd2Digit:
                    case TypeLength.Bcd4Digit:
                    case TypeLength.Bcd6Digit:
                    case TypeLength.Bcd8Digit:
                    case TypeLength.Bcd12Digit:
                        return BaseType.Integer;
                    case TypeLength.Real32:
                        return BaseType.Float;
                }
                return BaseType.Unknown;
            }
        }

        /// <summary>
        /// Parses the bytes from the MBus and converts them into the model.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="start">The start.</param>
        /// <returns></returns>
        public int Parse(IList<byte> input, int start)
        {
            // Returns the number of bytes consumed so the caller can advance to the next record.
            // For example, a one-byte DIF, a one-byte VIF and an Integer32 payload consume 6.
            int index = start;
            index += dataInfoField.Parse(input, index);
            index += valueInfoField.Parse(input, index);
            // No payload follows, so only the DIF and VIF bytes count.
            if (dataInfoField.TypeLength == TypeLength.NoData)
            {
                return index - start;
            }
            if (dataInfoField.TypeLength == TypeLength.VariableLength)
            {
                // Here the length comes from the first payload byte instead of the DIF.
                index = ReadVariableData(input, index);
            }
            else
            {
                index = ReadFixedData(input, index);
            }
            return index - start;
        }

        /// <summary>
        /// Byte counts per fixed DIF type. VariableLength is absent because its length is read from
        /// the data, and unlisted types give 0.
        /// </summary>
        static int GetDataLength(TypeLength typeLength)
        {
            switch (typeLength)
            {
                case TypeLength.Integer8:
                case TypeLength.Bcd2Digit:
                    return 1;
                case TypeLength.Integer16:
                case TypeLength.Bcd4Digit:
                    return 2;
                case TypeLength.Integer24:
                case TypeLength.Bcd6Digit:
                    return 3;
                case TypeLength.Integer32:
                case TypeLength.Real32:
                case TypeLength.Bcd8Digit:
                    return 4;
                case TypeLength.Integer48:
                case TypeLength.Bcd12Digit:
                    return 6;
                case TypeLength.Integer64:
                case TypeLength.SpecialFunctions:
                    return 8;
                case TypeLength.NoData:
                case TypeLength.SelectionforReadout:
                    return 0;
            }
            return 0;
        }

        public override string ToString()
        {
            // Shows the packed VIF in hex and the DIF type, not the payload.
            var retVal = String.Format("VIF: {0:X2}, {1}", valueInfoField.GetAsUInt(), dataInfoField.TypeLength);


            return retVal;
        }

        /// <summary>
        /// Returns text only for ASCII-string blocks, decoding the bytes in the reversed order
        /// ReadVariableData stored them. Every other block gives an empty string.
        /// </summary>
        public string GetDataAsString()
        {
            if (data == null)
            {
                return string.Empty;
            }

            if (Type == BaseType.String)
            {
                return Encoding.ASCII.GetString(data);
            }
            return string.Empty;
        }

        //Type G
        public DateTime? GetDataAsDateTime()
        {
            // Decodes a 16-bit date or a 32-bit date and time from the integer payload. It returns
            // null for all bits set, a day or month of 0, a month above 12, an hour above 23, a
            // minute above 59, a day past the month's end, or any other length.
            if (data == null)
            {
                return null;
            }

            if (dataInfoField.TypeLength == TypeLength.Integer16)
            {
                long val = GetDataAsLong();
                if ((val & 0xFFFF) == 0xFFFF)
                    return null; 

                // The year takes bits 12-15 as its high four bits and bits 5-7 as its low three.
                // So 0x30E0 gives (0x3000 >> 9) | (0xE0 >> 5) = 24 | 7 = 31.
                int day = ((int)(val & 0x001F));
                int month = ((int)((val & 0x0F00) >> 8));
                int year = ((int)((val & 0xF000) >> 9 | (val & 0x00E0) >> 5));

                // Year fields 0 to 80 are added to 2000, and 81 to 127 are added to 1900.
                if (day == 0 || month == 0 || month > 12 || day > DateTime.DaysInMonth((year <= 80 ? 2000 : 1900) + year, month))
                    return null;
                else
                    return new DateTime((year <= 80 ? 2000 : 1900) + year, month, day);
            }

            
            if (dataInfoField.TypeLength == TypeLength.Integer32)
            {
                long val = GetDataAsLong();
                if ((val & 0xFFFFFFFF) == 0xFFFFFFFF)
                    return null; 

                // Minute is in bits 0-5, hour in 8-12, day in 16-20 and month in 24-27. The year
                // joins bits 28-31 as high bits to bits 21-23 as low bits, the 16-bit layout
                // shifted up by 16.
                int min = ((int)val & 0x3F);
                int hour = ((int)((val & 0x1F00) >> 8));

                int day = ((int)((val & 0x1F0000) >> 16));
                int month = ((int)((val & 0x0F000000) >> 24));
                int year = ((int)((val & 0xF0E00000) >> 25 | (val & 0xE00000) >> 21));

                // Seconds are always 0, since the layout carries none.
                if (day == 0 || month == 0 || month > 12 || hour > 23 || min > 59 || day > DateTime.DaysInMonth((year <= 80 ? 2000 : 1900) + year, month))
                    return null;
                else
                    return new DateTime((year <= 80 ? 2000 : 1900) + year, month, day, hour, min, 0);
            }

            return null;
        }

        public string GetDataAsDateTimeString()
        {
            // Date only for a 16-bit DIF type; date and time for any other.
            var val = GetDataAsDateTime();
            if (val == null)
                return null;

            if (dataInfoField.TypeLength == TypeLength.Integer16)
            {
                return String.Format("{0:D4}-{1:D2}-{2:D2}", val.Value.Year, val.Value.Month, val.Value.Day);
            }
            else
            {
                return String.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}-{4:D2}-{5:D2}", val.Value.Year, val.Value.Month, val.Value.Day, val.Value.Hour, val.Value.Minute, val.Value.Second);
            }
        }

        /// <summary>
        /// Returns the actual data as a <see cref="long" /> value if available, else 0.
        /// </summary>
        /// <returns></returns>
        public long GetDataAsLong()
        {
            if (data == null)
            {
                return 0;
            }
            // Float, string and unknown blocks give 0 instead of a conversion.
            if (Type != BaseType.Integer)
            {
                return 0L;
            }
            switch (dataInfoField.TypeLength)
            {
                case TypeLength.Bcd2Digit:
                case TypeLength.Bcd4Digit:
                case TypeLength.Bcd6Digit:
                case TypeLength.Bcd8Digit:
                case TypeLength.Bcd12Digit:
                // Variable-length BCD shares the fixed BCD path; variable-length binary falls
                // through to the last case.
                case TypeLength.VariableLength when variableLengthType != VariableLengthType.BinaryNumber:
                {
                    // Works on a copy so that clearing the sign nibble leaves the stored bytes
                    // unchanged.
                    byte[] temp = new byte[this.data.Length];
                    Array.Copy(this.data, temp, this.data.Length);
                    bool isNegative = variableLengthType == VariableLengthType.NegativBcd;
                    // An F high nibble in the last byte acts as a minus sign, so 0xF5 marks the
                    // value negative and becomes 0x05 before conversion.
                    if ((temp[temp.Length - 1] & 0xf0) == 0xf0)
                    {
                        isNegative = true;
                        temp[temp.Length - 1] = (byte)(temp[temp.Length - 1] & 0x0f);
                    }

                    // Any nibble above 9 turns the whole value into 0.
                    if (!CheckValidBcd(temp, 0, temp.Length))
                        return 0L;

                    if (isNegative)
                    {
                        return -BcdConversion.BcdToLong(temp, 0, temp.Length, !this.lsbFirst);
                    }
                    return BcdConversion.BcdToLong(temp, 0, temp.Length, !this.lsbFirst);
                }
                case TypeLength.Integer8:
                    // Unsigned, so the range is 0 to 255.
                    return data[0];
                case TypeLength.Integer16:
                    // The short cast sign-extends: bytes 00 80 give -32768, and FF 7F give 32767.
                    return (short)(data[1] << 8 | data[0]);
                case TypeLength.Integer24:
                    // Not sign-extended: bytes FF FF FF give 16777215.
                    return data[2] << 0x10 | data[1] << 8 | data[0];
                case TypeLength.Integer32:
                    // Computed as an int, so a set top bit in data[3] yields a negative result.
                    return data[3] << 24 | data[2] << 0x10 | data[1] << 8 | data[0];
                case TypeLength.Integer48:
                    {
                        if (data.Length == 6)
                        {
                            // Needs exactly 6 bytes. The low word is cast to uint so its top bit
                            // does not spill into the upper 16 bits.
                            return ((long)(data[5] << 8 | data[4]) << 32) | (uint)(data[3] << 24 | data[2] << 0x10 | data[1] << 8 | data[0]);
                        }
                        return 0L;
                    }
                case TypeLength.Integer64:
                    {
                        // The value is joined from two 32-bit halves, with the low half cast to
                        // uint for the same reason. The high half sign-extends when widened, so
                        // the result is signed two's complement.
                        return ((long)(data[7] << 24 | data[6] << 0x10 | data[5] << 8 | data[4]) << 32) | (uint)(data[3] << 24 | data[2] << 0x10 | data[1] << 8 | data[0]);
                    }
                case TypeLength.Real32:
                    return 0L;
                case TypeLength.VariableLength:
                    {
                        // Reads the bytes as little-endian two's complement: the last byte
                        // supplies the sign through sbyte, and earlier bytes are shifted in below
                        // it. Bytes 00 FF give -1 << 8 | 0 = -256.
                        long binary = (sbyte)data[data.Length - 1];
                        for (int i = data.Length - 2; i >= 0; i--)
                        {
                            binary = binary << 8 | data[i];
                        }
                        return binary;
                    }
            }
            return 0L;
        }

        /// <summary>
        /// True only if both nibbles of every byte in the range are decimal digits.
        /// </summary>
        private bool CheckValidBcd(IList<byte> data, int offset, int length)
        {
            for (int i = offset; i < offset + length; i++)
            {
                byte b = data[i];

                var h1 = (b&0x0F);
                var h2 = (b>>4);

                if (h1 > 9 || h2 > 9)
                    return false;
            }
            return true;
        }

        int ReadVariableData(IList<byte> input, int offset)
        {
            // The first byte selects kind and length. Values up to 0xBF mean an ASCII string of
            // that many bytes. 0xCn is positive BCD, 0xDn negative BCD, 0xEn binary and 0xF0 to
            // 0xFA floating point, each with n bytes, so 0xC4 means four BCD bytes follow.
            byte id = input[offset];
            int length = 0;
            // String bytes are stored last-received first.
            if (id <= 0xbf)
            {
                variableLengthType = VariableLengthType.AsciiString;
                offset++;
                length = id;
                // A zero length leaves data as it was, null for a new block.
                if (length > 0)
                {
                    data = new byte[length];
                    for (int i = 0; i < length; i++)
                    {
                        data[length - 1 - i] = input[offset + i];
                    }
                }
                return offset + length;
            }
            if ((id & 0xf0) == 0xc0)
            {
                variableLengthType = VariableLengthType.PositiveBcd;
                offset++;
                length = id & 0xf;
            }
            else if ((id & 0xf0) == 0xd0)
            {
                variableLengthType = VariableLengthType.NegativBcd;
                offset++;
                length = id & 0xf;
            }
            else if ((id & 0xf0) == 0xe0)
            {
                variableLengthType = VariableLengthType.BinaryNumber;
                offset++;
                length = id & 0xf;
            }
            else if ((id >= 0xf0) && (id <= 0xfa))
            {
                variableLengthType = VariableLengthType.FloatingPointNumber;
                offset++;
                length = id & 0xf;
            }

            // Bytes 0xFB to 0xFF match no branch: the length stays 0, the offset is not advanced
            // and the kind is not changed.
            if (length > 0)
            {
                data = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    data[i] = input[offset + i];
                }
            }

            return offset + length;
        }

        int ReadFixedData(IList<byte> input, int offset)
        {
            // SelectionforReadout allocates an empty array, and SpecialFunctions reads 8 bytes.
            int length = GetDataLength(dataInfoField.TypeLength);
            this.data = new byte[length];
            for (int i = 0; i < length; i++)
            {
                data[i] = input[offset + i];
            }
            offset += length;

            return offset;
        }

        /// <summary>
        /// Returns the stored array itself, so changes made by the caller alter the block; null
        /// when no data was read.
        /// </summary>
        public byte[] GetDataAsBytes()
        {
            return this.data;
        }
    }
}
