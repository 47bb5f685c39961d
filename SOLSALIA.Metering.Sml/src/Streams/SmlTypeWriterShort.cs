using System.IO;
using SOLSALIA.Metering.Sml.Util;

namespace SOLSALIA.Metering.Sml.Streams
{
    /// <summary>
    /// Writes SML types to a stream, integers in the fewest bytes.
    /// </summary>
    public class SmlTypeWriterShort : SmlTypeWriter
    {
        /// <summary>
        /// Constructs a instance of SmlTypeWriter.
        /// </summary>
        /// <param name="stream"></param>
        public SmlTypeWriterShort(Stream stream)
            : base(stream)
        {
        }

        /// <summary>
        /// Writes the given value.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="dontUseShortFormat">Writes two bytes whatever the value (the CRC field).</param>
        public override void WriteUInt16(ushort? value, bool dontUseShortFormat = false)
        {
            // Null writes only the single void byte; no length is encoded for it.
            if (!value.HasValue)
            {
                stream.WriteByte(FieldTypeMasks.VoidElement);
                return;
            }

            // The CRC field must keep both bytes even when the value fits in one, so 0x00AB still
            // goes out as 00 AB.
            WriteInteger((byte)FieldType.UnsignedInteger, dontUseShortFormat ? 2 : IntegerHelper.GetDataByteCount(value.Value), value.Value);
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

            // Unsigned values take the fewest bytes, at least one: 0 takes one data byte, 256
            // takes two.
            WriteInteger((byte)FieldType.UnsignedInteger, IntegerHelper.GetDataByteCount(value.Value), value.Value);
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

            WriteInteger((byte)FieldType.UnsignedInteger, IntegerHelper.GetDataByteCount(value.Value), value.Value);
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

            // The cast keeps the two's-complement bits, and WriteInteger sends only the low
            // byteCount bytes, so -2 goes out as the single data byte 0xFE.
            WriteInteger((byte)FieldType.SignedInteger, IntegerHelper.GetDataByteCount(value.Value), (ulong)value.Value);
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

            WriteInteger((byte)FieldType.SignedInteger, IntegerHelper.GetDataByteCount(value.Value), (ulong)value.Value);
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

            WriteInteger((byte)FieldType.SignedInteger, IntegerHelper.GetDataByteCount(value.Value), (ulong)value.Value);
        }

        /// <summary>
        /// byteCount must be 1 to 8 and fit dataBytes; the length put into the first byte counts
        /// that byte itself.
        /// </summary>
        private void WriteInteger(byte type, int byteCount, ulong value)
        {
            // The low bits of the first byte carry the total length including itself, so a
            // two-byte value gives type | 3.
            dataBytes[0] = (byte)(type | (byteCount + 1));
            IntegerHelper.ToBytes(value, dataBytes, byteCount + 1);
            stream.Write(dataBytes, 0, byteCount + 1);
        }
    }
}
