using System.IO;
using SOLSALIA.Common.Utils;
using SOLSALIA.Metering.MBus.Utils;

namespace SOLSALIA.Metering.MBus.OMS
{
    /// <summary>
    /// A M-Bus Data Link layer telegram can be used to transport M-Bus Application Layer telegram and other transport layer telegrams.
    /// </summary>
    public class DllHeader
    {
        /// <summary>
        /// Control Field (C-Field).
        /// The Control Field specifies the function of the telegram, e.g. SND_NKE or RSP_UD.
        /// The Control Field is also used to transfer the Frame Count Bit (FCB) and the Frame Count Bit Valid (FCV) used for reliable communication.
        /// It is also used to transfer the Data Flow Control (DFC) bit allowing to signal a temporary receive problem (buffer overflow) of a Slave.
        /// </summary>
        public byte ControlField { get; set; }

        /// <summary>
        /// A three character abbreviation which is coded as three 5-bit characters. 
        /// It is coded so than when it is converted to ASCII it has three upper case letters (e.g. SOLSALIA, ABB).
        /// Zero is coded for all letters if no identifier is available and binary 01 is used for unknown identifiers.
        /// </summary>
        public byte[] ManufacturerField { get; set; }

        /// <summary>
        /// Each device has a unique address.
        /// Reserved Primary Addresses in the range of 250 - 255 are reserved for the protocol.
        /// </summary>
        public byte[] AddressField { get; set; }

        public string Manufacturer { get; set; }
        public uint Ident { get; set; }
        public byte Version { get; set; }
        public MBusMedium DeviceType { get; set; }

        #region Read
        /// <summary>
        /// Consumes exactly nine bytes: one C-field, two manufacturer bytes and six address bytes.
        /// A short stream does not throw: missing bytes read as zero, and a missing C-field as
        /// 0xFF, because ReadByte returns -1.
        /// </summary>
        public void Read(MemoryStream stream)
        {
            ControlField = (byte)stream.ReadByte();
            ManufacturerField = stream.ReadBytes(2);
            AddressField = stream.ReadBytes(6);

            Manufacturer = FixedDataHeader.GetManufacturerId(ManufacturerField, 0);
            // Ident is BCD-decoded from the first four address bytes. Byte 4 is the version and
            // byte 5 the device type.
            Ident = BcdConversion.BcdToUInt(AddressField, 0, 4, false);
            Version = AddressField[4];
            DeviceType = (MBusMedium)AddressField[5];
        }
        #endregion Read


    }
}
