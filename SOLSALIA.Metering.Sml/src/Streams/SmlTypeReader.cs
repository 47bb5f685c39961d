/*
 * Decodes SML type-length-value data from a stream, one field at a time, in the order it arrives.
 * The private Read consumes one type-length header and its payload into the shared typeBytes and
 * dataBytes buffers. Each typed method then checks the header and converts the bytes, so a value
 * must be taken before the next call overwrites them. Lists go through ReadSequenceLength, which
 * yields an element count; composite readers then read each element in turn, passing this reader
 * to the element types' own Read. Nothing is peeked or pushed back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.ComplexTypes;
using SOLSALIA.Metering.Sml.Exceptions;

namespace SOLSALIA.Metering.Sml.Streams
{
    public class SmlTypeReader
    {
        /// <summary>
        /// Caps how many type-length bytes one field may use; ReadTypeLengthData throws beyond it,
        /// and the same value sizes typeBytes.
        /// </summary>
        private const int MaxTypeLenghtBytes = 8;
        private readonly Stream stream;
        /// <summary>
        /// typeLength and dataLength describe the field Read consumed last: how many header bytes
        /// it had and how many payload bytes sit at the start of dataBytes.
        /// </summary>
        private int typeLength = 0;
        private int dataLength = 0;
        private readonly byte[] typeBytes = new byte[MaxTypeLenghtBytes];
        /// <summary>
        /// Payload buffer reused by every Read. It grows to fit a longer field but never shrinks,
        /// so bytes past dataLength can be left over from earlier fields, and methods that return
        /// payload must copy it.
        /// </summary>
        private byte[] dataBytes = new byte[128];

        public SmlTypeReader(Stream stream)
        {
            this.stream = stream;
        }

        #region Reading method
        /// <summary>
        /// The end-of-message marker is a single zero byte read straight from the stream, bypassing
        /// Read, so any other byte is rejected rather than parsed.
        /// </summary>
        public void ReadEndOfMessage()
        {
            int b = stream.ReadByte();
            if (b == -1)
                throw new UnexpectedEndOfSmlStream();
            if (b != 0x00)
                throw new UnexpectedSmlType("Expected EndOfSmlMsg");
        }

        /// <summary>
        /// Boolean is matched on the whole type-length byte, length bits included, so only that
        /// exact encoding passes; any non-zero payload byte counts as true.
        /// </summary>
        public bool? ReadOptionalBoolean()
        {
            if (!Read())    // type is void => end message => no boolean
                return null;
            if (typeBytes[0] != (byte)FieldType.Boolean)
                throw new UnexpectedSmlType("Expected Boolean");
            return dataBytes[0] != 0x00;
        }

        /// <summary>
        /// Same check as ReadOptionalBoolean, but a void field is an error instead of null.
        /// </summary>
        public bool ReadBoolean()
        {
            if (!Read())    // type is void => end message => no boolean
                throw new UnexpectedSmlType("Found void, expected Boolean");
            if (typeBytes[0] != (byte)FieldType.Boolean)
                throw new UnexpectedSmlType("Expected Boolean");
            return dataBytes[0] != 0x00;
        }

        /// <summary>
        /// The whole header byte must equal FieldType.UnsignedInteger8, length bits included, so
        /// any other integer encoding is rejected here.
        /// </summary>
        public byte? ReadOptionalUInt8()
        {
            if (!Read())    // type is void => no value
                return null;
            if (typeBytes[0] != (byte)FieldType.UnsignedInteger8)
                throw new UnexpectedSmlType("Expected Unsigned8");
            return dataBytes[0];
        }

        public byte ReadUInt8()
        {
            if (!Read())    // type is void => shouldn't
                throw new UnexpectedSmlType("Found void, expected Unsigned8");
            if (typeBytes[0] != (byte)FieldType.UnsignedInteger8)
                throw new UnexpectedSmlType("Expected Unsigned8");
            return dataBytes[0];
        }

        /// <summary>
        /// Accepts a one-byte header of the unsigned type whose length bits are at most 3. That
        /// length counts the header itself, so it allows up to two payload bytes. Shorter encodings
        /// are passed to IntegerHelper together with their actual dataLength.
        /// </summary>
        public ushort? ReadOptionalUInt16()
        {
            if (!Read())
                return null;
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.UnsignedInteger
                || (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0
                || (typeBytes[0] & FieldTypeMasks.LengthMask) > 3)
                throw new UnexpectedSmlType("Expected Unsigned16");
            // read data bytes == value
            return Util.IntegerHelper.ToUShort(dataBytes, dataLength);
        }

        public ushort ReadUInt16()
        {
            if (!Read())
                throw new UnexpectedSmlType("Found void, expected Unsigned16");
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.UnsignedInteger
                || (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0
                || (typeBytes[0] & FieldTypeMasks.LengthMask) > 3)
                throw new UnexpectedSmlType("Expected Unsigned16");
            // read data bytes == value
            return Util.IntegerHelper.ToUShort(dataBytes, dataLength);
        }

        /// <summary>
        /// Same pattern with a limit of 5, that is up to four payload bytes; for example, a header
        /// with length 3 carries two bytes and is still accepted as a 32-bit value.
        /// </summary>
        public uint? ReadOptionalUInt32()
        {
            if (!Read())
                return null;
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.UnsignedInteger
                || (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0
                || (typeBytes[0] & FieldTypeMasks.LengthMask) > 5)
                throw new UnexpectedSmlType("Expected Unsigned32");
            // read data bytes == value
            return Util.IntegerHelper.ToUInt(dataBytes, dataLength);
        }

        public uint ReadUInt32()
        {
            if (!Read())
                throw new UnexpectedSmlType("Found void, expected Unsigned32");
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.UnsignedInteger
                || (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0
                || (typeBytes[0] & FieldTypeMasks.LengthMask) > 5)
                throw new UnexpectedSmlType("Expected Unsigned32");
            // read data bytes == value
            return Util.IntegerHelper.ToUInt(dataBytes, dataLength);
        }

        /// <summary>
        /// The limit of 9 allows up to eight payload bytes, the full width of a 64-bit value.
        /// </summary>
        public ulong? ReadOptionalUInt64()
        {
            if (!Read())
                return null;
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.UnsignedInteger
                || (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0
                || (typeBytes[0] & FieldTypeMasks.LengthMask) > 9)
                throw new UnexpectedSmlType("Expected Unsigned64");
            // read data bytes == value
            return Util.IntegerHelper.ToULong(dataBytes, dataLength);
        }

        public ulong ReadUInt64()
        {
            if (!Read())
                throw new UnexpectedSmlType("Found void, expected Unsigned64");
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.UnsignedInteger
                || (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0
                || (typeBytes[0] & FieldTypeMasks.LengthMask) > 9)
                throw new UnexpectedSmlType("Expected Unsigned64");
            // read data bytes == value
            return Util.IntegerHelper.ToULong(dataBytes, dataLength);
        }

        /// <summary>
        /// The signed 8-bit readers mirror the unsigned ones; the payload byte is reinterpreted as
        /// sbyte, so 0xFF yields -1.
        /// </summary>
        public sbyte? ReadOptionalInt8()
        {
            if (!Read())    // type is void => no value
                return null;
            if (typeBytes[0] != (byte)FieldType.SignedInteger8)
                throw new UnexpectedSmlType("Expected Integer8");
            return (sbyte)dataBytes[0];
        }

        public sbyte ReadInt8()
        {
            if (!Read())    // type is void => shouldn't
                throw new UnexpectedSmlType("Found void, expected Integer8");
            if (typeBytes[0] != (byte)FieldType.SignedInteger8)
                throw new UnexpectedSmlType("Expected Integer8");
            return (sbyte)dataBytes[0];
        }

        /// <summary>
        /// Signed readers use the same length limits as their unsigned counterparts (3, 5 and 9,
        /// header included), but they check the signed type bits and convert through the signed
        /// IntegerHelper methods.
        /// </summary>
        public short? ReadOptionalInt16()
        {
            if (!Read())
                return null;
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.SignedInteger
                || (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0
                || (typeBytes[0] & FieldTypeMasks.LengthMask) > 3)
                throw new UnexpectedSmlType("Expected Integer16");
            // read data bytes == value
            return Util.IntegerHelper.ToShort(dataBytes, dataLength);
        }

        public short ReadInt16()
        {
            if (!Read())
                throw new UnexpectedSmlType("Found void, expected Integer16");
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.SignedInteger
                || (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0
                || (typeBytes[0] & FieldTypeMasks.LengthMask) > 3)
                throw new UnexpectedSmlType("Expected Integer16");
            // read data bytes == value
            return Util.IntegerHelper.ToShort(dataBytes, dataLength);
        }

        public int? ReadOptionalInt32()
        {
            if (!Read())
                return null;
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.SignedInteger
                || (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0
                || (typeBytes[0] & FieldTypeMasks.LengthMask) > 5)
                throw new UnexpectedSmlType("Expected Integer32");
            // read data bytes == value
            return Util.IntegerHelper.ToInt(dataBytes, dataLength);
        }

        public int ReadInt32()
        {
            if (!Read())
                throw new UnexpectedSmlType("Found void, expected Integer32");
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.SignedInteger
                || (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0
                || (typeBytes[0] & FieldTypeMasks.LengthMask) > 5)
                throw new UnexpectedSmlType("Expected Integer32");
            // read data bytes == value
            return Util.IntegerHelper.ToInt(dataBytes, dataLength);
        }

        public long? ReadOptionalInt64()
        {
            if (!Read())
                return null;
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.SignedInteger
                || (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0
                || (typeBytes[0] & FieldTypeMasks.LengthMask) > 9)
                throw new UnexpectedSmlType("Expected Integer64");
            // read data bytes == value
            return Util.IntegerHelper.ToLong(dataBytes, dataLength);
        }

        public long ReadInt64()
        {
            if (!Read())
                throw new UnexpectedSmlType("Found void, expected Integer64");
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.SignedInteger
                || (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0
                || (typeBytes[0] & FieldTypeMasks.LengthMask) > 9)
                throw new UnexpectedSmlType("Expected Integer64");
            // read data bytes == value
            return Util.IntegerHelper.ToLong(dataBytes, dataLength);
        }

        /// <summary>
        /// Only the type bits are checked, so octet strings with multi-byte headers are accepted.
        /// The payload is copied out because the next Read overwrites dataBytes.
        /// treatVoidAsEmptyArray chooses between null and an empty array for a void field.
        /// </summary>
        public byte[] ReadOctetstring(bool treatVoidAsEmptyArray = false)
        {
            if (!Read())    // type is void => no octet string
                return treatVoidAsEmptyArray ? new byte[] { } : null;

            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.OctetString)
                throw new UnexpectedSmlType("Expected Octet String");
            byte[] result = new byte[dataLength];
            Array.Copy(dataBytes, result, dataLength);
            return result;
        }

        /// <summary>
        /// A void field gives an empty string rather than null, the same result as a zero-length
        /// octet string; the payload is decoded as UTF-8.
        /// </summary>
        public string ReadString()
        {
            if (!Read())    // type is void => end message => no string
                return string.Empty;
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.OctetString)
                throw new UnexpectedSmlType("Expected Octet String");
            return Encoding.UTF8.GetString(dataBytes, 0, dataLength);
        }

        /// <summary>
        /// An OBIS id must be an octet string of exactly six bytes, mapped in order to A through F;
        /// void yields Obis.Obis.Void instead of null.
        /// </summary>
        public ObisId ReadObisId()
        {
            if (!Read())    // type is void => end message => no obis id
                return Obis.Obis.Void;
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.OctetString)
                throw new UnexpectedSmlType("Expected Octet String");
            if (dataLength != 6)
                throw new UnexpectedSmlType("Expected Octet String with length of 6 bytes (OBIS id)");
            return new ObisId
            {
                A = dataBytes[0],
                B = dataBytes[1],
                C = dataBytes[2],
                D = dataBytes[3],
                E = dataBytes[4],
                F = dataBytes[5],
            };
        }
        #endregion

        /// <summary>
        /// Reads a generic SML value and returns it boxed. Every signed integer comes back as long
        /// and every unsigned one as ulong, whatever its encoded width. Octet strings come back as
        /// a copied byte array, and two-element choice lists as Time, TimestampedValue or
        /// CosemScalerUnit. Void returns null.
        /// </summary>
        public object ReadValue()
        {
            // read next byte
            if (!Read())
                return null;

            // cover boolean
            if (typeBytes[0] == (byte)FieldType.Boolean)
                return dataBytes[0] != 0x00;

            // cover other types
            FieldType type = (FieldType)(byte)(typeBytes[0] & FieldTypeMasks.TypeMask);
            // Boolean is tested above on the full header byte; this switch looks at the type bits
            // alone.
            switch (type)
            {
                case FieldType.SignedInteger:
                    return Util.IntegerHelper.ToLong(dataBytes, dataLength);
                case FieldType.UnsignedInteger:
                    return Util.IntegerHelper.ToULong(dataBytes, dataLength);
                case FieldType.OctetString:
                    byte[] result = new byte[dataLength];
                    Array.Copy(dataBytes, result, dataLength);
                    return result;

                // Here the header is the list header itself. It must be a single byte announcing
                // two elements, the choice tag and the chosen value, which are then read as
                // separate fields.
                case FieldType.ListOf:
                    // here come only Time or TimestampedValue or CosemScalerUnit
                    if ((typeBytes[0] & FieldTypeMasks.LengthMask) != 0x02 
                        || (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0x00)
                        throw new UnexpectedSmlType("Not a valid SML_Value: expected SML_ListType");

                    switch ((ListTypeChoice)ReadUInt8())
                    {
                        case ListTypeChoice.Time:
                            return ReadTime();

                        case ListTypeChoice.TimestampedValue:
                            return ReadTimestampedValue();

                        case ListTypeChoice.UndefinedCosemValue:
                            return ReadCosemScalerUnit();
                    }
                    // An unknown choice tag breaks out of the switch and ends in the same
                    // exception as an unsupported type.
                    break;
            }

            throw new UnexpectedSmlType("Not a valid SML_Value type");
        }

        /// <summary>
        /// Reads a two-element choice list whose header must be a single byte with length bits of
        /// two. An unsigned-8 tag selects how the second element is read, and the entry types read
        /// themselves from this reader. Void returns null; an unknown tag throws.
        /// </summary>
        public object ReadProcParValue()
        {
            // read next byte
            if (!Read())
                return null;
            if ((typeBytes[0] & FieldTypeMasks.LengthMask) != 0x02 
                || (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0x00)
                throw new UnexpectedSmlType("Expected SML_ProcParValue");

            switch ((ProcParValueChoice)ReadUInt8())
            {
                case ProcParValueChoice.Value:
                    return ReadValue();

                case ProcParValueChoice.PeriodEntry:
                    PeriodEntry periodEntry = new PeriodEntry();
                    periodEntry.Read(this);
                    return periodEntry;

                case ProcParValueChoice.TupelEntry:
                    TupelEntry tupelEntry = new TupelEntry();
                    tupelEntry.Read(this);
                    return tupelEntry;

                case ProcParValueChoice.Time:
                    return ReadTime();

                case ProcParValueChoice.ListEntry:
                    ListEntry listEntry = new ListEntry();
                    listEntry.Read(this);
                    return listEntry;
            }
            throw new UnexpectedSmlType("Not a valid SML_ProcParValue choice");
        }

        /// <summary>
        /// Void returns null. Otherwise three fields follow in the order time, status and value,
        /// which object initializer assignments keep because they run in the order written.
        /// </summary>
        public TimestampedValue ReadTimestampedValue()
        {
            // list with 3 elements
            int listLen = ReadSequenceLength();
            if (listLen == 0)
                return null;
            if (listLen != 3)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_TimestampedValue");
            return new TimestampedValue
            {
                Time = ReadTime(),
                Status = ReadUInt64(),
                Value = ReadValue(),
            };
        }

        /// <summary>
        /// A scaler-unit is wrapped twice: an outer two-element list holding tag 1, then an inner
        /// two-element list with a signed 8-bit scaler and an unsigned 8-bit unit code cast to
        /// Unit. A void outer list returns null; a void inner list reads as length 0 and throws.
        /// </summary>
        public CosemScalerUnit ReadCosemScalerUnit()
        {
            int listLen = ReadSequenceLength();
            if (listLen == 0)
                return null;
            if (listLen != 2)
                throw new UnexpectedSmlType("Invalid sequence length for ScalerUnit struct: expected length = 2");
            // get tag == 1
            if (ReadUInt8() != 1)
                throw new UnexpectedSmlType("Expected tag 'ScalerUnit' not found");
            // read second list with 2 elements
            listLen = ReadSequenceLength();
            if (listLen != 2)
                throw new UnexpectedSmlType("Invalid sequence length for ScalerUnit values: expected length = 2");

            var scaler = ReadInt8();
            var unit = (SOLSALIA.Common.Units.Unit)ReadUInt8();
            return new CosemScalerUnit(scaler, unit);
        }

        /// <summary>
        /// Time is a two-element choice list with an unsigned-8 tag first. Second-index and
        /// timestamp tags are followed by one 32-bit value. A local timestamp is followed by a
        /// nested three-element list of timestamp, local offset and season-time offset. Void
        /// returns null; an unknown tag throws.
        /// </summary>
        public Time ReadTime()
        {
            int listLen = ReadSequenceLength();
            if (listLen == 0)
                return null;
            if (listLen != 2)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_Time");

            Time result = new Time();
            result.Type = (TimeType)ReadUInt8();
            switch (result.Type)
            {
                case TimeType.SecondIndex:
                case TimeType.Timestamp:
                    result.Timestamp = ReadUInt32();
                    break;
                case TimeType.LocalTimestamp:
                    // ReadSequenceLength returns 0 for void, so a void local-timestamp body also
                    // fails this check.
                    if (ReadSequenceLength() != 3)
                        throw new UnexpectedSmlType();
                    result.Timestamp = ReadUInt32();
                    result.LocalOffset = ReadInt16();
                    result.SeasonTimeOffset = ReadInt16();
                    break;
                default:
                    throw new UnexpectedSmlType("Not a valid SML_Time choice");
            }
            return result;
        }

        /// <summary>
        /// A void list and an explicitly empty list both read as length 0 and return null, so
        /// callers must handle null instead of an empty list. Each element is created with new T()
        /// and reads itself from this reader in stream order.
        /// </summary>
        public List<T> ReadList<T>() where T : ISmlType, new()
        {
            int listLen = ReadSequenceLength();
            if (listLen == 0)
                return null;
            List<T> list = new List<T>(listLen);
            for (int i = 0; i < listLen; i++)
            {
                T entry = new T();
                entry.Read(this);
                list.Add(entry);
            }
            return list;
        }

        /// <summary>
        /// Same null-for-empty rule; each element is read as a six-byte OBIS id, and a void element
        /// becomes Obis.Obis.Void in the list.
        /// </summary>
        public List<ObisId> ReadObisIdList()
        {
            int listLen = ReadSequenceLength();
            if (listLen == 0)
                return null;
            List<ObisId> list = new List<ObisId>(listLen);
            for (int i = 0; i < listLen; i++)
                list.Add(ReadObisId());
            return list;
        }

        /// <summary>
        /// Same null-for-empty rule; void elements are stored as null entries.
        /// </summary>
        public List<byte[]> ReadByteArrayList()
        {
            int listLen = ReadSequenceLength();
            if (listLen == 0)
                return null;
            List<byte[]> list = new List<byte[]>(listLen);
            for (int i = 0; i < listLen; i++)
                list.Add(ReadOctetstring());
            return list;
        }

        /// <summary>
        /// A tree node has three fields: name, a ProcParValue and a child list read recursively
        /// through ReadList&lt;Tree&gt;. Childs is therefore null for a node sent with a void or
        /// empty child list.
        /// </summary>
        public Tree ReadTree()
        {
            int listLen = ReadSequenceLength();
            if (listLen == 0)
                return null;
            if (listLen != 3)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_Tree");
            return new Tree
            {
                NameAsBytes = ReadOctetstring(),
                Value = ReadProcParValue(),
                Childs = ReadList<Tree>(),
            };
        }

        /// <summary>
        /// reads the sequence-length-field without data (and don't check no other different data)
        /// </summary>
        /// <returns>length of sequence</returns>
        public int ReadSequenceLength()
        {
            // check sequence
            int i = stream.ReadByte();
            // Reads the header byte directly instead of through Read, so a list header is consumed
            // without touching the payload buffers, and void counts as an empty sequence.
            if (i == FieldTypeMasks.VoidElement)
                return 0;
            if ((i & FieldTypeMasks.TypeMask) != (byte)FieldType.ListOf)
                throw new UnexpectedSmlType("Expected sequence length");
            // Unlike in Read, the length here is an element count and does not include the header
            // bytes: two header bytes with length bits 1 and 2 give 0x12, that is 18 elements.
            int len = i & FieldTypeMasks.LengthMask;
            while ((i & FieldTypeMasks.AdditionalLengthByte) == FieldTypeMasks.AdditionalLengthByte)
            {
                i = stream.ReadByte();
                if (i == -1)
                    throw new UnexpectedEndOfSmlStream();
                len = (len << 4) + (i & FieldTypeMasks.LengthMask);
            }
            return len;
        }

        /// <summary>
        /// Combines the length bits of consecutive header bytes, four bits per byte, and stops
        /// after the first byte without the continuation flag; the result counts header and payload
        /// together.
        /// </summary>
        private static int GetTypeLength(byte[] data)
        {
            int i = 0;
            foreach (var b in data)
            {
                i <<= 4; // four bits
                i |= b & FieldTypeMasks.LengthMask;
                if ((b & FieldTypeMasks.AdditionalLengthByte) == 0x00)
                    break;
            }
            return i;
        }

        /// <summary>
        /// Stores the already-read first header byte and each continuation byte in typeBytes,
        /// leaving typeLength at the number of header bytes. More than MaxTypeLenghtBytes of them
        /// throw UnsupportedTypeLength.
        /// </summary>
        private void ReadTypeLengthData(byte firstTypeLengthByte)
        {
            // read TypeLength ==> presumes first byte is missing
            typeBytes[0] = firstTypeLengthByte;
            typeLength = 1;
            int b = 0;
            do
            {
                if (typeLength >= MaxTypeLenghtBytes)
                    throw new UnsupportedTypeLength();
                b = stream.ReadByte();
                if (b == -1)
                    throw new UnexpectedEndOfSmlStream();

                typeBytes[typeLength] = (byte)b;
                typeLength++;
            } while ((b & FieldTypeMasks.AdditionalLengthByte) != 0x00);
        }

        /// <summary>
        /// Consumes one field: returns false for void, or true after setting typeBytes, typeLength
        /// and dataLength and filling dataBytes. End of stream throws instead of returning false,
        /// so callers never see a partial field.
        /// </summary>
        private bool Read()
        {
            int inByte = stream.ReadByte();
            if (inByte == -1)
                throw new UnexpectedEndOfSmlStream();

            if (inByte == FieldTypeMasks.VoidElement)
                return false;

            if ((inByte & FieldTypeMasks.AdditionalLengthByte) == 0x00)
            {
                // one-byte-field
                int fieldLength = inByte & FieldTypeMasks.LengthMask;
                // In a one-byte header the length covers the header too: length bits of 3 mean the
                // header plus two payload bytes, so dataLength becomes 2.
                typeBytes[0] = (byte)inByte;
                typeLength = 1;
                // A list header carries an element count, not a byte length, so no payload is read
                // here; callers that need the count use ReadSequenceLength instead.
                if ((byte)(typeBytes[0] & FieldTypeMasks.TypeMask) == (byte)FieldType.ListOf)
                {
                    dataLength = 0;
                    return true;
                }
                // read data
                dataLength = fieldLength - 1;
                // ensure data buffer
                if (dataLength > dataBytes.Length)
                    dataBytes = new byte[dataLength];
                // ReadAtLeast with throwOnEndOfStream set to false returns how many bytes arrived,
                // so a short count means the stream ended inside the payload.
                if (stream.ReadAtLeast(dataBytes.AsSpan(0, dataLength), dataLength, false) < dataLength)
                    throw new UnexpectedEndOfSmlStream();
            }
            else
            {
                // multi-byte-field
                // read TypeLength
                ReadTypeLengthData((byte)inByte);
                // Subtracting the header count turns the total into the payload size: header bytes
                // with length bits 1 and 3 give 0x13 = 19, and minus 2 header bytes that leaves 17
                // payload bytes.
                dataLength = GetTypeLength(typeBytes) - typeLength;
                // when field is a list => return
                if ((byte)(typeBytes[0] & FieldTypeMasks.TypeMask) == (byte)FieldType.ListOf)
                {
                    dataLength = 0;
                    return true;
                }
                // ensure data buffer length
                if (dataLength > dataBytes.Length)
                {
                    // Growth is refused at 1024 × 1024 bytes or more; a field that still fits the
                    // current buffer skips this check.
                    if (dataLength >= 1024 * 1024)
                    {
                        throw new SmlException($"Unsupported content length: {dataLength}");       // just in case
                    }
                    else
                        dataBytes = new byte[dataLength];
                }
                // read data
                if (stream.ReadAtLeast(dataBytes.AsSpan(0, dataLength), dataLength, false) < dataLength)
                    throw new UnexpectedEndOfSmlStream();
            }
            return true;    // exists field
        }
    }
}
