/*
 * Encodes values as SML fields on a stream: a tag byte carries the type in the TypeMask bits and a
 * length in the low nibble, with 0x80 marking that another length byte follows. Missing values
 * such as null, empty strings or arrays, empty lists and invalid OBIS ids become the single void
 * byte 0x01. Composite values are written as a list tag with their element count followed by the
 * elements, so WriteValue, WriteProcParValue, WriteTime and WriteList call each other recursively.
 * Integers wider than eight bits are left to subclasses, which share the dataBytes scratch buffer
 * with the methods here.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.ComplexTypes;
using SOLSALIA.Metering.Sml.Exceptions;

namespace SOLSALIA.Metering.Sml.Streams
{
    /// <summary>
    /// Basic class for writing SML types.
    /// </summary>
    public abstract class SmlTypeWriter
    {
        protected const int MaxTypeLenghtBytes = 8;

        protected const int MaxDataBytes = 8;

        protected readonly Stream stream;

        /// <summary>
        /// Scratch buffer in which a header or value is assembled before one stream.Write; sixteen
        /// bytes cover the five length bytes of WriteLengthBytes as well as a tag plus eight value
        /// bytes.
        /// </summary>
        protected readonly byte[] dataBytes = new byte[2 * MaxDataBytes];

        protected SmlTypeWriter(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Writes the void type.
        /// </summary>
        public void WriteVoid()
        {
            // The length nibble 1 counts only the tag byte itself, so no content follows.
            stream.WriteByte(FieldTypeMasks.VoidElement);
        }

        /// <summary>
        /// Writes the given boolean.
        /// </summary>
        /// <param name="value"></param>
        public void WriteBoolen(bool? value)
        {
            if (!value.HasValue)
            {
                stream.WriteByte(FieldTypeMasks.VoidElement);
                return;
            }

            stream.WriteByte((byte)FieldType.Boolean);
            // The tag byte is taken from FieldType as is, followed by one value byte: 1 for true,
            // 0 for false.
            stream.WriteByte((byte)(value.Value ? 1 : 0));
        }

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public void WriteUInt8(byte? value)
        {
            if (!value.HasValue)
            {
                stream.WriteByte(FieldTypeMasks.VoidElement);
                return;
            }

            stream.WriteByte((byte)FieldType.UnsignedInteger8);
            stream.WriteByte(value.Value);
        }

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public void WriteInt8(sbyte? value)
        {
            if (!value.HasValue)
            {
                stream.WriteByte(FieldTypeMasks.VoidElement);
                return;
            }

            stream.WriteByte((byte)FieldType.SignedInteger8);
            // The cast keeps the two's complement bit pattern, so -1 is sent as 0xFF.
            stream.WriteByte((byte)value.Value);
        }

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public abstract void WriteUInt16(ushort? value, bool dontUseShortFormat = false);

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public abstract void WriteInt16(short? value);

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public abstract void WriteUInt32(uint? value);

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public abstract void WriteInt32(int? value);

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public abstract void WriteUInt64(ulong? value);

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public abstract void WriteInt64(long? value);

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public void WriteString(string value)
        {
            // An empty string is written as void just like null, so the two cannot be told apart
            // once encoded.
            if (string.IsNullOrEmpty(value))
            {
                stream.WriteByte(FieldTypeMasks.VoidElement);
                return;
            }

            // The string is stored as its UTF-8 bytes, so the byte count, not the character count,
            // sets the length header.
            WriteSmlData(FieldType.OctetString, Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public void WriteOctetstring(byte[] value)
        {
            if (value == null || value.Length == 0)
            {
                stream.WriteByte(FieldTypeMasks.VoidElement);
                return;
            }

            WriteSmlData(FieldType.OctetString, value);
        }

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public void WriteObisId(ObisId value)
        {
            if (!value.Valid)
            {
                stream.WriteByte(FieldTypeMasks.VoidElement);
                return;
            }

            // Single-byte header whose length nibble 7 counts this byte plus the six bytes A to F,
            // the same count WriteLengthBytes gives for six bytes (6 + 1).
            dataBytes[0] = 0x07;
            dataBytes[1] = value.A;
            dataBytes[2] = value.B;
            dataBytes[3] = value.C;
            dataBytes[4] = value.D;
            dataBytes[5] = value.E;
            dataBytes[6] = value.F;
            stream.Write(dataBytes, 0, 7);
        }

        /// <summary>
        /// Writes the given generic value.
        /// </summary>
        /// <param name="value"></param>
        public void WriteValue(object value)
        {
            if (value == null)
            {
                WriteVoid();
                return;
            }

            // The checks test the exact boxed run-time type, so an int never matches long or
            // short, and a type not listed below, such as double, reaches the exception at the
            // end.
            if (value is bool)
            {
                WriteBoolen((bool)value);
                return;
            }

            if (value is long)
            {
                WriteInt64((long)value);
                return;
            }

            if (value is int)
            {
                WriteInt32((int)value);
                return;
            }

            if (value is short)
            {
                WriteInt16((short)value);
                return;
            }

            if (value is sbyte)
            {
                WriteInt8((sbyte)value);
                return;
            }

            if (value is ulong)
            {
                WriteUInt64((ulong)value);
                return;
            }

            if (value is uint)
            {
                WriteUInt32((uint)value);
                return;
            }

            if (value is ushort)
            {
                WriteUInt16((ushort)value);
                return;
            }

            if (value is byte)
            {
                WriteUInt8((byte)value);
                return;
            }

            if (value is byte[])
            {
                WriteOctetstring((byte[])value);
                return;
            }

            if (value is string)
            {
                WriteString((string)value);
                return;
            }

            if (value is ObisId)
            {
                WriteObisId((ObisId)value);
                return;
            }

            if (value is Time)
            {
                // Time and TimestampedValue are wrapped as a two-element choice: a list tag of 2,
                // an unsigned byte selecting the alternative (1 for Time, 2 for a timestamped
                // value), then the value.
                WriteSequenceLength(2);
                WriteUInt8(1);
                WriteTime(value as Time);
                return;
            }

            if (value is TimestampedValue)
            {
                WriteSequenceLength(2);
                WriteUInt8(2);
                WriteTimestampedValue(value as TimestampedValue);
                return;
            }

            if (value is CosemScalerUnit)
            {
                WriteCosemScalerUnit(value as CosemScalerUnit);
                return;
            }

            throw new SmlException("Unsupported value type");
        }

        /// <summary>
        /// Writes the given generic value.
        /// </summary>
        /// <param name="value"></param>
        public void WriteProcParValue(object value)
        {
            if (value == null)
            {
                WriteVoid();
                return;
            }

            // An empty array replaces the whole choice with void here, before any wrapper is
            // written.
            if (value is byte[] && ((byte[])value).Length == 0)
            {
                WriteVoid();
                return;
            }

            // Each recognised type gets a two-element choice with its own selector (PeriodEntry 2,
            // TupelEntry 3, Time 4, ListEntry 5); the entry then writes its fields through this
            // writer.
            if (value is PeriodEntry)
            {
                WriteSequenceLength(2);
                WriteUInt8(2);
                (value as PeriodEntry).Write(this);
                return;
            }

            if (value is TupelEntry)
            {
                WriteSequenceLength(2);
                WriteUInt8(3);
                (value as TupelEntry).Write(this);
                return;
            }

            if (value is Time)
            {
                WriteSequenceLength(2);
                WriteUInt8(4);
                WriteTime(value as Time);
                return;
            }

            if (value is ListEntry)
            {
                WriteSequenceLength(2);
                WriteUInt8(5);
                (value as ListEntry).Write(this);
                return;
            }

            // Anything else becomes choice 1 holding a plain value, e.g. the string "on" gives a
            // list tag of 2, the byte 1, then the octet string; types WriteValue does not handle
            // make it throw SmlException.
            WriteSequenceLength(2);
            WriteUInt8(1);
            WriteValue(value);
        }

        /// <summary>
        /// Writes the given list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        public void WriteList<T>(List<T> list)
            where T : ISmlType, new()
        {
            if (list == null || list.Count == 0)
            {
                WriteVoid();
                return;
            }

            // The list tag holds the element count, not a byte size; each element then writes
            // itself through ISmlType.Write with this writer.
            WriteSequenceLength(list.Count);
            foreach (T value in list)
            {
                value.Write(this);
            }
        }

        /// <summary>
        /// Writes the given list.
        /// </summary>
        /// <param name="list"></param>
        public void WriteObisIdList(List<ObisId> list)
        {
            if (list == null || list.Count == 0)
            {
                WriteVoid();
                return;
            }

            WriteSequenceLength(list.Count);
            foreach (ObisId value in list)
            {
                WriteObisId(value);
            }
        }

        /// <summary>
        /// Writes the given list.
        /// </summary>
        /// <param name="list"></param>
        public void WriteByteArrayList(List<byte[]> list)
        {
            if (list == null || list.Count == 0)
            {
                WriteVoid();
                return;
            }

            WriteSequenceLength(list.Count);
            foreach (byte[] value in list)
            {
                WriteOctetstring(value);
            }
        }

        /// <summary>
        /// Writes the given object.
        /// </summary>
        /// <param name="value"></param>
        public void WriteTime(Time value)
        {
            if (value == null)
            {
                WriteVoid();
                return;
            }

            // A time is a two-element choice: the TimeType as a byte selector, then the value in
            // the form that type needs.
            WriteSequenceLength(2);
            WriteUInt8((byte)value.Type);
            switch (value.Type)
            {
                case TimeType.SecondIndex:
                case TimeType.Timestamp:
                    // Second index and timestamp both carry a single unsigned 32-bit value.
                    WriteUInt32(value.Timestamp);
                    break;
                case TimeType.LocalTimestamp:
                    // A local timestamp nests a list of three: the timestamp and two signed 16-bit
                    // offsets.
                    WriteSequenceLength(3);
                    WriteUInt32(value.Timestamp);
                    WriteInt16(value.LocalOffset);
                    WriteInt16(value.SeasonTimeOffset);
                    break;
            }
        }

        /// <summary>
        /// Writes the given timestamped value.
        /// </summary>
        /// <param name="value"></param>
        public void WriteTimestampedValue(TimestampedValue value)
        {
            if (value == null)
            {
                WriteVoid();
                return;
            }

            // Three elements in fixed order: time, 64-bit status and the value through WriteValue,
            // which may nest further choices.
            WriteSequenceLength(3);
            WriteTime(value.Time);
            WriteUInt64(value.Status);
            WriteValue(value.Value);
        }

        /// <summary>
        /// Writes the given scaler unit.
        /// </summary>
        /// <param name="value"></param>
        private void WriteCosemScalerUnit(CosemScalerUnit value)
        {
            if (value == null)
            {
                WriteVoid();
                return;
            }

            // Produces choice 3 holding choice 1 holding a list of the signed scaler and the unit
            // byte, i.e. three nested list tags of 2 before the two values.
            WriteSequenceLength(2);
            WriteUInt8(3);
            WriteSequenceLength(2);
            WriteUInt8(1);
            WriteSequenceLength(2);
            WriteInt8(value.Scaler);
            WriteUInt8((byte)value.Unit);
        }

        /// <summary>
        /// Writes the given tree as octet strings as a sequence
        /// </summary>
        /// <param name="tree"></param>
        public void WriteTree(Tree tree)
        {
            if (tree == null)
            {
                WriteVoid();
                return;
            }

            // A node is a list of three: name bytes, value via WriteProcParValue and children; a
            // node without children ends with a void byte because WriteList writes void for an
            // empty list.
            WriteSequenceLength(3);
            WriteOctetstring(tree.NameAsBytes);
            WriteProcParValue(tree.Value);
            WriteList(tree.Childs);
        }

        /// <summary>
        /// Writes the end of message type.
        /// </summary>
        public void WriteEndOfMessage()
        {
            stream.WriteByte(0x00);
        }

        /// <summary>
        /// Writes the given length.
        /// </summary>
        /// <param name="length"></param>
        public void WriteSequenceLength(int length)
        {
            // An empty list is sent as void rather than as a list tag with length zero.
            if (length == 0)
            {
                stream.WriteByte(FieldTypeMasks.VoidElement);
                return;
            }

            int countOfbytes = CalcLengthByteCount(length);
            // Moves the highest used nibble to bits 28 to 31 so the loop can peel nibbles from the
            // top; e.g. 20 needs two nibbles and 20 << 24 = 0x14000000.
            length <<= 4 * (8 - countOfbytes);
            for (int i = 0; i < countOfbytes; i++)
            {
                // The top nibble goes into the low four bits; the first byte also gets the list
                // type bits and every byte but the last gets the 0x80 continuation flag, so 20
                // yields (0x1 | ListOf | 0x80) then 0x04.
                int b = (int)((length & 0xF0000000) >> 28);
                if (i == 0)
                {
                    b |= (byte)FieldType.ListOf;
                }

                if (i <= (countOfbytes - 2))
                {
                    b |= FieldTypeMasks.AdditionalLengthByte;
                }

                dataBytes[i] = (byte)b;
                length <<= 4;
            }

            stream.Write(dataBytes, 0, countOfbytes);
        }

        /// <summary>
        /// Calculates the count of bytes the given length need.
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        static protected int CalcLengthByteCount(int length)
        {
            // Returns the number of hex digits of the length, zero for zero; above the fixed
            // thresholds it takes log base 16 of length + 1, e.g. 4096 gives just over 3, rounded
            // up to 4.
            if (length == 0)
            {
                return 0;
            }
            else if (length < 16)
            {
                return 1;
            }
            else if (length < 256)
            {
                return 2;
            }
            else if (length < 4096)
            {
                return 3;
            }
            else
            {
                return (int)System.Math.Ceiling(System.Math.Log(length + 1) / System.Math.Log(16));
            }
        }

        /// <summary>
        /// Writes the given data.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="data"></param>
        private void WriteSmlData(FieldType type, byte[] data)
        {
            // The header is written first, then the raw bytes.
            WriteLengthBytes(type, data.Length);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Writes the given length bytes.
        /// </summary>
        /// <param name="length"></param>
        private void WriteLengthBytes(FieldType type, int length)
        {
            // The encoded length counts the header bytes too: n data bytes behind k header bytes
            // store n + k, split into nibbles over the k bytes, and each bound keeps n + k within
            // k nibbles, e.g. n < 15 keeps n + 1 at most 15.
            int countOfbytes = 0;
            if (length < 15)
            {
                dataBytes[0] = (byte)(length + 1);
                countOfbytes = 1;
            }
            else if (length < 254)
            {
                // Example: 20 bytes give 22 = 0x16, so the first byte is 0x80 | 0x1 and the second
                // 0x06; only the last byte lacks the continuation flag.
                int formatedLength = length + 2;
                dataBytes[0] = (byte)(FieldTypeMasks.AdditionalLengthByte | (0x0F & (formatedLength >> 4)));
                dataBytes[1] = (byte)(0x0F & formatedLength);
                countOfbytes = 2;
            }
            else if (length < 4093)
            {
                int formatedLength = length + 3;
                dataBytes[0] = (byte)(((formatedLength >> 8) & 0x0F) | FieldTypeMasks.AdditionalLengthByte);
                dataBytes[1] = (byte)(((formatedLength >> 4) & 0x0F) | FieldTypeMasks.AdditionalLengthByte);
                dataBytes[2] = (byte)(0x0F & formatedLength);
                countOfbytes = 3;
            }
            else if (length < 65531)
            {
                int formatedLength = length + 4;
                dataBytes[0] = (byte)(((formatedLength >> 12) & 0x0F) | FieldTypeMasks.AdditionalLengthByte);
                dataBytes[1] = (byte)(((formatedLength >> 8) & 0x0F) | FieldTypeMasks.AdditionalLengthByte);
                dataBytes[2] = (byte)(((formatedLength >> 4) & 0x0F) | FieldTypeMasks.AdditionalLengthByte);
                dataBytes[3] = (byte)((formatedLength & 0x0F));
                countOfbytes = 4;
            }
            else if (length < 1048570)
            {
                int formatedLength = length + 5;
                dataBytes[0] = (byte)(((formatedLength >> 16) & 0x0F) | FieldTypeMasks.AdditionalLengthByte);
                dataBytes[1] = (byte)(((formatedLength >> 12) & 0x0F) | FieldTypeMasks.AdditionalLengthByte);
                dataBytes[2] = (byte)(((formatedLength >> 8) & 0x0F) | FieldTypeMasks.AdditionalLengthByte);
                dataBytes[3] = (byte)(((formatedLength >> 4) & 0x0F) | FieldTypeMasks.AdditionalLengthByte);
                dataBytes[4] = (byte)(0x0F & formatedLength);
                countOfbytes = 5;
            }
            else
            {
                // Five nibbles hold at most 0xFFFFF, so larger contents cannot be described; this
                // throws System.Exception, not SmlException.
                throw new System.Exception("Elements with more than 1048570 bytes not supported.");
            }

            // The type bits are merged into the first header byte only, after its length nibble is
            // in place.
            dataBytes[0] |= (byte)type;
            stream.Write(dataBytes, 0, countOfbytes);
        }
    }
}
