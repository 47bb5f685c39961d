using System;
using System.Collections.Generic;
using SOLSALIA.Common.Utils;

namespace SOLSALIA.Metering.MBus
{
    /// <summary>
    /// The FixedDataHeader is the first part of user data inside a Variable data structure M-Bus telegram. It is the most 
    /// important part, as it contains the identification system, the communication control and the manufacturer of the encoding plan.
    /// </summary>
    public class FixedDataHeader
    {
        /// <summary>
        /// Gets or sets the ident number (card serialnumber).
        /// </summary>
        /// <value>The ident number.</value>
        public uint IdentNumber { get; set; }
        /// <summary>
        /// Gets or sets the manufacturer code.
        /// </summary>
        /// <value>The manufacturer code.</value>
        public string Manufacturer { get; set; }
        /// <summary>
        /// Gets or sets the manufacturer specific LSB of the Version Code.
        /// </summary>
        /// <value>The version.</value>
        public byte Version { get; set; }
        /// <summary>
        /// Gets or sets the basic medium (i.e Cold- ,Hot-water).
        /// </summary>
        /// <value>The medium.</value>
        public MBusMedium Medium { get; set; }
        /// <summary>
        /// Gets or sets the access number.
        /// </summary>
        /// <value>The access number.</value>
        public byte AccessNumber { get; set; }
        /// <summary>
        /// Gets or sets the status of Device compliant to EN 13757-7
        /// </summary>
        /// <value>The status.</value>
        public MBusStatus Status { get; set; }
        /// <summary>
        /// Gets or sets the signature.
        /// </summary>
        /// <value>The signature.</value>
        public UInt16 Signature { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FixedDataHeader"/> class.
        /// </summary>
        public FixedDataHeader()
        {
            // Defaults keep every property defined before Parse runs; Manufacturer starts empty
            // rather than null.
            this.Signature = 0;
            this.Status = MBusStatus.Ok;
            this.AccessNumber = 0;
            this.Medium = MBusMedium.Others;
            this.Version = 0;
            this.Manufacturer = string.Empty;
            this.IdentNumber = 0;
        }

        /// <summary>
        /// Gets the manufacturer id.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="start">The start.</param>
        /// <returns>The Manufacturer Code in a 2 Byte writing</returns>
        public static string GetManufacturerId(IList<Byte> input, int start)
        {
            // The two bytes are read little-endian and split into three 5-bit fields, each plus
            // 64, so 1 maps to 'A'. Bit 15 is ignored. Bytes 0x21, 0x04 give 0x0421, fields 1, 1,
            // 1 and "AAA"; a zero field yields '@'.
            var manuId = (UInt16)(input[start] | (input[start + 1] << 8));
            string manufacturer = new String(new Char[] { 
                (Char)(((manuId & 0x7C00) >> 10) + 64), 
                (Char)(((manuId & 0x03E0) >> 5) + 64), 
                (Char)((manuId & 0x001F) + 64) });
            return manufacturer;
        }

        /// <summary>
        /// Extracts the Fixed Data Header from an input buffer.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="start">The start.</param>
        /// <returns>>The index-offset to the next Data Information Field.</returns>
        public int Parse(IList<byte> input, int start)
        {
            // Expects at least 12 bytes from start: 4 BCD ident bytes, 2 manufacturer bytes, then
            // version, medium, access number, status and a little-endian 2-byte signature.
            IdentNumber = BcdConversion.BcdToUInt(input, start, 4);
            Manufacturer = GetManufacturerId(input, start + 4);
            Version = input[start + 6];
            // Enum casts do not validate, so undefined medium or status bytes are kept as raw
            // numbers.
            Medium = (MBusMedium)input[start + 7];
            AccessNumber = input[start + 8];
            Status = (MBusStatus)input[start + 9];
            Signature = (UInt16)(input[start + 10] | (input[start + 11] << 8));
            // The header length is always 12, so callers add this to start to reach the next
            // field.
            return 12;
        }
    }
}
