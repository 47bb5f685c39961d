using System.IO;
using SOLSALIA.Metering.Sml.Util;

namespace SOLSALIA.Metering.Sml.Streams
{
    /// <summary>
    /// Writes SML types to a stream.
    /// </summary>
    public class SmlTypeWriterLong : SmlTypeWriter
    {
        /// <summary>
        /// Constructs a instance of SmlTypeWriter.
        /// </summary>
        /// <param name="stream"></param>
        public SmlTypeWriterLong(Stream stream)
            : base(stream)
        {
        }

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public override void WriteUInt16(ushort? value, bool dontUseShortFormat = false)
        {
            // Every integer takes its full fixed width whatever its value, so dontUseShortFormat
            // has no effect here. Null writes only the single void byte, with no type byte.
            if (!value.HasValue)
            {
                stream.WriteByte(FieldTypeMasks.VoidElement);
                return;
            }

            dataBytes[0] = (byte)FieldType.UnsignedInteger16;
            // ToBytes fills indices 2 and 1 big-endian and never touches index 0, so the type byte
            // set above survives. Example: 0x1234 goes out as type, 0x12, 0x34.
            IntegerHelper.ToBytes(value.Value, dataBytes, 3);
            // Three bytes: one type byte plus two data bytes.
            stream.Write(dataBytes, 0, 3);
        }

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public override void WriteUInt32(uint? value)
        {
            if (!value.HasValue)
            {
                stream.WriteByte(FieldTypeMasks.VoidElement);
                return;
            }

            dataBytes[0] = (byte)FieldType.UnsignedInteger32;
            // Length 5 is the type byte plus four data bytes, so 1 goes out as type, 00, 00, 00,
            // 01.
            IntegerHelper.ToBytes(value.Value, dataBytes, 5);
            stream.Write(dataBytes, 0, 5);
        }

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public override void WriteUInt64(ulong? value)
        {
            if (!value.HasValue)
            {
                stream.WriteByte(FieldTypeMasks.VoidElement);
                return;
            }

            dataBytes[0] = (byte)FieldType.UnsignedInteger64;
            // Length 9 is the type byte plus eight data bytes.
            IntegerHelper.ToBytes(value.Value, dataBytes, 9);
            stream.Write(dataBytes, 0, 9);
        }

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public override void WriteInt16(short? value)
        {
            if (!value.HasValue)
            {
                stream.WriteByte(FieldTypeMasks.VoidElement);
                return;
            }

            dataBytes[0] = (byte)FieldType.SignedInteger16;
            // The short is written as its two's-complement bits: -2 goes out as type, 0xFF, 0xFE.
            IntegerHelper.ToBytes(value.Value, dataBytes, 3);
            stream.Write(dataBytes, 0, 3);
        }

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public override void WriteInt32(int? value)
        {
            if (!value.HasValue)
            {
                stream.WriteByte(FieldTypeMasks.VoidElement);
                return;
            }

            dataBytes[0] = (byte)FieldType.SignedInteger32;
            IntegerHelper.ToBytes(value.Value, dataBytes, 5);
            stream.Write(dataBytes, 0, 5);
        }

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        public override void WriteInt64(long? value)
        {
            if (!value.HasValue)
            {
                stream.WriteByte(FieldTypeMasks.VoidElement);
                return;
            }

            dataBytes[0] = (byte)FieldType.SignedInteger64;
            IntegerHelper.ToBytes(value.Value, dataBytes, 9);
            stream.Write(dataBytes, 0, 9);
        }
    }
}
