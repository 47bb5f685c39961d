using System;
using System.IO;

namespace SOLSALIA.Metering.MBus.OMS
{
    /// <summary>
    ///     OMS transport layer header TPL
    /// </summary>
    public class TplHeader : IFrameHeader
    {
        /// <summary>
        ///     Gets/sets a value indecating whether the header is a short one
        /// </summary>
        public bool IsShort { get; set; }

        /// <summary>
        ///     Gets/sets the control information as defined in EN 13757-3
        /// </summary>
        public byte ControlInformationField { get; set; }

        /// <summary>
        ///     Gets/sets the identification number
        /// </summary>
        public byte[] IdentificationNumber { get; set; }

        /// <summary>
        ///     Gets/sets the manufacturer
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        ///     Gets/sets the meter version
        /// </summary>
        public byte Version { get; set; }

        /// <summary>
        ///     Gets/sets the device type
        /// </summary>
        public MBusMedium DeviceType { get; set; }

        /// <summary>
        ///     Gets/sets the access number
        /// </summary>
        public byte AccessNumber { get; set; }

        /// <summary>
        ///     Gets/sets the status
        /// </summary>
        public byte Status { get; set; }

        /// <summary>
        ///     Gets the configuration field
        /// </summary>
        public OmsConfigWord ConfigurationField { get; private set; }

        /// <summary>
        ///     Gets/sets the data
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        ///     Gets/sets the headedata, including the ci field. This is needed for de- and encrypting packets.
        /// </summary>
        public byte[] HeaderData { get; set; }

        /// <summary>
        ///     Queries whether a value indicates a TPL header
        /// </summary>
        /// <param name="ci">the value</param>
        /// <returns>true on success</returns>
        public static bool IsTplHeader(byte ci)
        {
            return IsShortTplHeader(ci) || IsLongTplHeader(ci);
        }

        /// <summary>
        ///     Queries whether a value indicates a short TPL header
        /// </summary>
        /// <param name="ci">the value</param>
        /// <returns>true on success</returns>
        private static bool IsShortTplHeader(byte ci)
        {
            // A short header carries only the access number, status and configuration word, plus
            // an optional extension byte. 0x8A is short, but HasData excludes it, so no payload is
            // read after it.
            switch (ci)
            {
                case 0x67:
                case 0x6E:
                case 0x74:
                case 0x7A:
                case 0x7D:
                case 0x7F:
                case 0x9E:
                    return true;
                case 0x8A:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        ///     Queries whether a value indicates a long TPL header
        /// </summary>
        /// <param name="ci">the value</param>
        /// <returns>true on success</returns>
        private static bool IsLongTplHeader(byte ci)
        {
            // A long header adds four identification bytes, two manufacturer bytes, a version and
            // a device type before the short header fields. 0x8B is long and also carries no
            // payload.
            switch (ci)
            {
                case 0x68:
                case 0x6F:
                case 0x72:
                case 0x75:
                case 0x7C:
                case 0x7E:
                case 0x9F:
                    return true;
                case 0x8B:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the data type has data
        /// </summary>
        /// <param name="ci">the data type</param>
        /// <returns>true on success</returns>
        private static bool HasData(byte ci)
        {
            // For 0x8A and 0x8B, Read never assigns Data, so the property keeps whatever value it
            // had before (null on a new instance).
            return ci != 0x8A && ci != 0x8B;
        }

        /// <summary>
        ///     Reads the OMS data
        /// </summary>
        /// <param name="ci">the data type</param>
        /// <param name="stream">the telegram stream</param>
        public void Read(byte ci, MemoryStream stream)
        {
            // Any CI that neither list contains throws ArgumentException before any byte of the
            // stream is consumed.
            if (!IsTplHeader(ci))
            {
                throw new ArgumentException(string.Format("CI = {0:X2} not supported for TPL", ci));
            }

            ControlInformationField = ci;
            // The CI byte is passed in rather than read from the stream. The caller must therefore
            // have consumed it already, and the stream must start at the first header byte.
            var start = stream.Position;

            if (IsShortTplHeader(ControlInformationField))
            {
                IsShort = true;
                ReadShortHeader(stream);
            }
            else if (IsLongTplHeader(ControlInformationField))
            {
                IsShort = false;
                ReadLongHeader(stream);
            }

            // The header is read a second time to capture its raw bytes, with the CI placed in
            // front. For example, a short header without an extension is 4 bytes, giving 5 bytes
            // of HeaderData. A long header without an extension is 12 bytes, giving 13. After this
            // re-read the stream is back at the end of the header, ready for ReadData.
            var headerSize = stream.Position - start;
            stream.Position = start;
            var data = new byte[headerSize + 1];
            data[0] = ci;
            stream.Read(data, 1, (int)headerSize);
            HeaderData = data;

            if (HasData(ControlInformationField))
            {
                ReadData(stream);
            }
        }

        /// <summary>
        ///     Reads the short header
        /// </summary>
        /// <param name="stream">the telegram stream</param>
        private void ReadShortHeader(MemoryStream stream)
        {
            // Past the end of the stream, ReadByte returns -1, which this cast turns into 0xFF
            // without raising an error.
            AccessNumber = (byte)stream.ReadByte();
            Status = (byte)stream.ReadByte();
            // C# evaluates arguments left to right, so the first configuration byte in the stream
            // becomes the first constructor argument.
            ConfigurationField = new OmsConfigWord((byte)stream.ReadByte(), (byte)stream.ReadByte());
            if (ConfigurationField.HasExtensionField)
            {
                // note Page 62, Figure 30 is wrong; IsLast bit does not delete any extension words
                ConfigurationField.SetExtensionField((byte)stream.ReadByte());
            }
        }

        /// <summary>
        ///     Reads the long header
        /// </summary>
        /// <param name="stream">the telegram stream</param>
        private void ReadLongHeader(MemoryStream stream)
        {
            var temp = new byte[4];
            stream.Read(temp, 0, temp.Length);
            // The identification number is kept as four raw bytes in stream order, without
            // decoding.
            IdentificationNumber = temp;

            temp = new byte[2];
            stream.Read(temp, 0, temp.Length);
            Manufacturer = FixedDataHeader.GetManufacturerId(temp, 0);
            Version = (byte)stream.ReadByte();
            DeviceType = (MBusMedium)stream.ReadByte();
            // The short header fields always follow the eight long-header bytes, so this call must
            // come after them.
            ReadShortHeader(stream);
        }

        /// <summary>
        ///     Reads the data
        /// </summary>
        /// <param name="stream">the telegram stream</param>
        private void ReadData(MemoryStream stream)
        {
            // Everything up to the end of the stream is taken as payload. When the header ends the
            // stream, this is an empty array.
            var allData = new byte[stream.Length - stream.Position];
            stream.Read(allData, 0, allData.Length);
            Data = allData;
        }
    }
}
