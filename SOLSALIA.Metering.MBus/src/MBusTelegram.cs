using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace SOLSALIA.Metering.MBus
{
	/// <summary>
	/// An M-Bus telegram. The formats are told apart by size: a single character E5 (1 byte), a
	/// short frame (5 bytes), a control frame (9 bytes) and a long frame (10 to 261 bytes).
	/// </summary>
	public class MBusTelegram : IMBusTelegram
	{
        private readonly FixedDataHeader fixedDataHeader = new FixedDataHeader();
        private readonly List<VariableDataBlock> variableDataBlocks = new List<VariableDataBlock>();
        private byte[] rawData;
        private byte controlField;
        private byte addressField;
        private byte controlInfoField;
        protected TelegramFormat TelegramFormat;

        /// <summary>
        /// RawData stays null until SetData is called.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public MBusTelegram()
        {
        }

        /// <summary>
        /// Builds a short frame at once. Example: control 5B and address 01 give 10 5B 01 5C 16.
        /// </summary>
        public MBusTelegram(byte controlField, byte addressField)
        {
            this.controlField = controlField;
            this.addressField = addressField;
            this.TelegramFormat = TelegramFormat.ShortFrame;
            var frame = new List<byte>();
            SerializeShortFrame(frame);
            this.rawData = frame.ToArray();
        }

        public byte[] RawData
        {
            get
            {
                return this.rawData;
            }

            protected set
            {
                this.rawData = value;
            }
        }

        /// <summary>
        /// The 8 digit BCD number of the meter
        /// </summary>
        public uint IdentNumber
        {
            get
            {
                return fixedDataHeader.IdentNumber;
            }
        }

        /// <summary>
        /// Gets the parsed variable data blocks.
        /// </summary>
        /// <value>The data.</value>
        public List<VariableDataBlock> VariableDataBlocks
        {
            get
            {
                return this.variableDataBlocks;
            }
        }

        /// <summary>
        /// Gets the mbus telegram format.
        /// </summary>
        /// <value>The telegram format.</value>
        public TelegramFormat Format
        {
            get
            {
                return this.TelegramFormat;
            }
        }

        /// <summary>
        /// Gets the fixed data header.
        /// </summary>
        /// <value>The fixed data header.</value>
        public FixedDataHeader FixedDataHeader
        {
            get
            {
                return fixedDataHeader;
            }
        }

        public MBusMedium MeterMedium
        {
            get
            {
                return fixedDataHeader.Medium;
            }
        }

        /// <summary>
        /// The MBus Medium
        /// </summary>
        public MBusMedium Medium
        {
            get
            {
                return fixedDataHeader.Medium;
            }
        }


        /// <summary>
        /// The xxx from the 3 character manufacturer code (Actaris -> ACW)
        /// </summary>
        public string Manufacturer
        {
            get
            {
                return fixedDataHeader.Manufacturer;
            }
        }

        /// <summary>
        /// Mbus Version (not used by ABB)
        /// </summary>
        public byte Version
        {
            get
            {
                return fixedDataHeader.Version;
            }
        }


        /// <summary>
        /// Type of the device (electricity)
        /// </summary>
        public MBusMedium DeviceType
        {
            get
            {
                return fixedDataHeader.Medium;
            }
        }

        /// <summary>
        /// Direction of the telegram rsp. direction of the slave
        /// </summary>
        public TelegramDirection Direction
        {
            get
            {
                switch (this.TelegramFormat)
                {
                    case TelegramFormat.Invalid:
                        break;
                    case TelegramFormat.SingleCharacter:
                        break;
                    case TelegramFormat.ShortFrame:
                        // In a short frame the C field is at byte 1. Bit 6 clear means a reply.
                        return (this.rawData[1] & 0x40) == 0 ? TelegramDirection.Reply : TelegramDirection.Calling;
                    case TelegramFormat.ControlFrame:
                    case TelegramFormat.LongFrame:
                        // In control and long frames the C field is at byte 4, after 68 L L 68.
                        return (rawData[4] & 0x40) == 0 ? TelegramDirection.Reply : TelegramDirection.Calling;
                    default:
                        break;
                }
                return TelegramDirection.Unknown;
            }
        }

        /// <summary>
        /// The Address.Shortframe returns the Primary Address, longframe the Secondary Address.
        /// </summary>
        public byte Address
        {
            get
            {
                switch (this.TelegramFormat)
                {
                    case TelegramFormat.Invalid:
                    case TelegramFormat.SingleCharacter:
                        return 0;
                    case TelegramFormat.ShortFrame:
                        return rawData[2];
                    case TelegramFormat.ControlFrame:
                    case TelegramFormat.LongFrame:
                        return rawData[5];
                    default:
                        return 0;
                }
            }
            set
            {
                switch (this.TelegramFormat)
                {
                    case TelegramFormat.Invalid:
                    case TelegramFormat.SingleCharacter:
                        return;
                    case TelegramFormat.ShortFrame:
                        // addressField is kept in step with the frame, and the checksum over C and
                        // A is rebuilt.
                        rawData[2] = addressField = value;
                        rawData[3] = CalcCheckSum(rawData, 1, 2);
                        break;
                    case TelegramFormat.ControlFrame:
                    case TelegramFormat.LongFrame:
                        rawData[5] = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the data of the MBus to be parsed.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>true if data was successfully read, false otherwise.</returns>
        public bool SetData(IList<byte> data)
        {
            try
            {
                // Any exception while checking or parsing, including the one from a null input,
                // makes this return false.
                this.TelegramFormat = CheckTelegramFormat(data);
                rawData = data.ToArray();
                // Control frames and single characters return true without parsing any fields.
                switch (TelegramFormat)
                {
                    case MBus.TelegramFormat.LongFrame:
                        return ParseLongFrame(rawData);
                    case MBus.TelegramFormat.ShortFrame:
                        this.controlField = rawData[1];
                        this.addressField = rawData[2];
                        break;
                    case MBus.TelegramFormat.Invalid:
                        return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        #region ISerializable Members

        /// <summary>
        /// Serializes this instance into the specified output.
        /// </summary>
        /// <param name="output">The output.</param>
        public void Serialize(List<byte> output)
        {
            // Only short frames are written. Any other format adds nothing to the output.
            switch (this.TelegramFormat)
            {
                case TelegramFormat.ShortFrame:
                    SerializeShortFrame(output);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Determines whether the give control information is lsb first.
        /// </summary>
        /// <param name="ci">The ci.</param>
        /// <returns>true if it is lsb first data, false otherwise.</returns>
        private static bool IsLsbFirstData(byte ci)
        {
            // Data for these CI values is most significant byte first. All other CI values are
            // least significant byte first.
            switch (ci)
            {
                case 0x55:
                case 0x56:
                case 0x76:
                case 0x77:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Determines whether the specified buffer is single character telegram.
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        /// <returns>
        /// 	<c>true</c> if the specified buffer is a single character telegram; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsSingleCharacterTelegram(IList<byte> rawData)
        {
            return rawData.Count == 1 && rawData[0] == 0xE5;
        }

        /// <summary>
        /// Determines whether the specified buffer is short frame telegram.
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        /// <returns>
        /// 	<c>true</c> if the specified buffer is a short frame telegram; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsShortFrameTelegram(IList<byte> rawData)
        {
            // The layout is 10 C A CS 16. CS is the sum of C and A, at bytes 1 and 2.
            if (rawData.Count != 5)
                return false;
            if (rawData[0] != 0x10 || rawData[4] != 0x16)
                return false;
            if (rawData[3] != CalcCheckSum(rawData, 1, rawData.Count - 3))
                return false;
            return true;
        }

        /// <summary>
        /// Determines whether the specified buffer is control frame telegram.
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        /// <returns>
        /// 	<c>true</c> if the specified buffer is control frame telegram; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsControlFrameTelegram(IList<byte> rawData)
        {
            // The layout is 68 03 03 68 C A CI CS 16. CS covers bytes 4 to 6.
            if (rawData.Count != 9)
                return false;
            if (rawData[0] != 0x68 || rawData[1] != 0x03 || rawData[2] != 0x03 || rawData[3] != 0x68 || rawData[8] != 0x16)
                return false;
            if (rawData[7] != CalcCheckSum(rawData, 4, rawData.Count - 3))
                return false;
            return true;
        }

        /// <summary>
        /// Determines whether the specified buffer is long frame telegram.
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        /// <returns>
        /// 	<c>true</c> if the specified buffer is long frame telegram; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsLongFrameTelegram(IList<byte> rawData)
        {
            // 261 is 4 header bytes, an L of at most 255 bytes, the checksum and the stop byte.
            // The checksum covers byte 4 up to the byte before it.
            if (rawData.Count <= 9 || rawData.Count > 261)
                return false;
            if (rawData[0] != 0x68 || rawData[3] != 0x68 || rawData[rawData.Count - 1] != 0x16)
                return false;
            if (rawData[rawData.Count - 2] != CalcCheckSum(rawData, 4, rawData.Count - 3))
                return false;
            return true;
        }

        /// <summary>
        /// Calculates the check sum of a byte array.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="start">The start index</param>
        /// <param name="end">The end index</param>
        /// <returns>The arythmethic sum of the bytes in the input array.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "result")]
        public static byte CalcCheckSum(IList<byte> data, int start, int end)
        {
            // The end index is inclusive, and the sum wraps mod 256. Example: 0xFF + 0x02 gives
            // 0x01.
            byte result = 0x00;
            for (int i = start; i <= end; i++)
            {
                result += data[i];
            }
            return result;
        }


        /// <summary>
        /// Checks the type of the MBus telegram.
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        /// <returns>The Telegram Format</returns>
        private static TelegramFormat CheckTelegramFormat(IList<byte> rawData)
        {
            if (rawData == null)
                return TelegramFormat.Invalid;
            if (IsSingleCharacterTelegram(rawData))
                return TelegramFormat.SingleCharacter;
            if (IsShortFrameTelegram(rawData))
                return TelegramFormat.ShortFrame;
            else if (IsControlFrameTelegram(rawData))
                return TelegramFormat.ControlFrame;
            else if (IsLongFrameTelegram(rawData))
                return TelegramFormat.LongFrame;
            return TelegramFormat.Invalid;
        }

        /// <summary>
        /// Gets the Control Field
        /// </summary>
        public bool AccessDemand
        {
            get
            {
                // Both flags read the control field from the last parsed or constructed frame.
                return (this.controlField & 0x20) > 0;
            }
        }

        /// <summary>
        /// Gets the Control Field
        /// </summary>
        public bool DataFlowControl
        {
            get
            {
                return (this.controlField & 0x10) > 0;
            }
        }

        /// <summary>
        /// This is set only while parsing a long frame, and is reset at the start of each parse.
        /// </summary>
        public bool MoreRecordsInNextTelegram { get; private set; }

        /// <summary>
        /// Parses the long frame.
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        /// <returns></returns>
        private bool ParseLongFrame(IList<byte> rawData)
        {
            int index, size;

            MoreRecordsInNextTelegram = false;
            this.variableDataBlocks.Clear();

            // Extracts the fixed data header
            index = this.fixedDataHeader.Parse(rawData, 7);

            // Offset to next Variable Data Information structure (AFTER the fixed data header)
            index = index + 7;
            this.controlField = rawData[4];
            this.addressField = rawData[5];
            this.controlInfoField = rawData[6];
            // Common Information [Profile A]
            bool isLSB = IsLsbFirstData(this.controlInfoField);

            // The last two bytes are the checksum and the stop byte.
            while (index < rawData.Count - 2)
            {
                if (rawData[index] == 0x1F)
                    MoreRecordsInNextTelegram = true;

                // Any DIF with the low nibble F, including 1F, ends the record list. The bytes
                // after it are not parsed as records.
                if ((rawData[index] & 0x0F) == 0x0F)
                    return true;

                VariableDataBlock variableDataBlock = new VariableDataBlock(isLSB);

                // A block that consumes no bytes ends the loop, so it cannot repeat forever.
                if ((size = variableDataBlock.Parse(rawData, index)) == 0)
                    break;

                this.variableDataBlocks.Add(variableDataBlock);

                index += size;
            }
            return index != 0;
        }

        private void SerializeShortFrame(List<byte> output)
        {
            var currentPos = output.Count;
            output.Add((byte)0x10);
            output.Add(this.controlField);
            output.Add(this.addressField);
            // The checksum counts from currentPos, so a frame appended to a non-empty list sums
            // only its own C and A.
            output.Add(CalcCheckSum(output, currentPos + 1, output.Count - 1));
            output.Add((byte)0x16);
        }
	}
}
