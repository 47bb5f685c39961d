using SOLSALIA.Common.Crypto;
using System;
using System.IO;
using System.Linq;

namespace SOLSALIA.Metering.MBus.OMS
{
    /// <summary>
    /// Declares possible values for the header type of an EXLL header
    /// </summary>
    public enum ExtendedLinkLayerHeaderType : byte
    {
        /// <summary>
        /// Contains extendsed address, security and time information
        /// </summary>
        Type1 = 0x8C,

        /// <summary>
        /// Contains extendsed address, security, time infration and manufacturer specific data
        /// </summary>
        Type2 = 0x8D,

        /// <summary>
        /// Contains extendsed address and time information
        /// </summary>
        Type3 = 0x8E,

        /// <summary>
        /// Contains extendsed address, security, time information and FC-ESP fields
        /// </summary>
        Type4 = 0x8F,
    }

    /// <summary>
    ///     Declares possible values for the encrytion field of an OMS EXLL header
    /// </summary>
    public enum ExtendedLinkLayerEncryption
    {
        /// <summary>
        ///     No encrytion
        /// </summary>
        None = 0,

        /// <summary>
        ///     8.2.3 — Security Mode EN 13757/OMS V2.0.1; 128 Bit AES-Counter Mode
        /// </summary>
        Aes128Ctr = 1
    }

    /// <summary>
    ///     OMS expanded Link layerEXLL header (EXLL) (2013 Standard EN 13757-4:2013)
    /// </summary>
    public class ExpandedLinkLayerHeader
    {
        /// <summary>
        ///     Gets or sets the header type
        /// </summary>
        public ExtendedLinkLayerHeaderType HeaderType { get; set; }

        /// <summary>
        ///     Gets or sets the communication type
        /// </summary>
        public byte CommunicationType { get; set; }

        /// <summary>
        ///     Gets or sets the manufacturer
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        ///     Gets or sets the identification number, which is a 4 byte long number in BCD
        /// </summary>
        public byte[] IdentificationNumber { get; set; }

        /// <summary>
        ///     Gets or sets the meter version
        /// </summary>
        public byte Version { get; set; }

        /// <summary>
        ///     Gets or sets the device type
        /// </summary>
        public MBusMedium DeviceType { get; set; }

        /// <summary>
        ///     Gets or sets the frame number for frame counting
        /// </summary>
        public byte[] FrameNumber { get; set; }

        /// <summary>
        ///     Gets or sets the encryption
        /// </summary>
        public ExtendedLinkLayerEncryption Enc { get; set; }

        /// <summary>
        ///     Gets or sets the encrypted data
        /// </summary>
        public byte[] EncryptedData { get; set; }

        /// <summary>
        ///     Gets or sets the decrypted data
        /// </summary>
        public byte[] DecryptedData { get; set; }

        /// <summary>
        ///     Queries whether a byte is a valid MBus Clockheader (EXLL) (for EN 13757-4:2013)
        /// </summary>
        /// <param name="ci">the value to query</param>
        /// <returns>true on success</returns>
        public static bool IsEllHeader(byte ci)
        {
            // Any byte casts to the enum, so the switch limits accepted values to 0x8C through
            // 0x8F.
            switch ((ExtendedLinkLayerHeaderType)ci)
            {
                case ExtendedLinkLayerHeaderType.Type1:
                case ExtendedLinkLayerHeaderType.Type2:
                case ExtendedLinkLayerHeaderType.Type3:
                case ExtendedLinkLayerHeaderType.Type4:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        ///     Reads the EXLL header
        /// </summary>
        /// <param name="ci">the binary value</param>
        /// <param name="stream">the telegram stream</param>
        public void Read(byte ci, MemoryStream stream)
        {
            if (!IsEllHeader(ci))
            {
                throw new ArgumentException(string.Format("CI = {0:X2} not supported for EXLL", ci));
            }

            // After the CI the header takes 15 bytes: communication type 1, manufacturer 2,
            // identification 4, version 1, device type 1, frame number 5 and encryption 1.
            HeaderType = (ExtendedLinkLayerHeaderType)ci;
            CommunicationType = (byte)stream.ReadByte();

            var temp = new byte[2];
            stream.Read(temp, 0, temp.Length);
            Manufacturer = FixedDataHeader.GetManufacturerId(temp, 0);

            temp = new byte[4];
            stream.Read(temp, 0, temp.Length);
            IdentificationNumber = temp;

            //// The other devices have the version and type-addresses jammed together
            //// OMS is different in this Regard, but to get a common interface we have toassume it
            Version = (byte)stream.ReadByte();
            DeviceType = (MBusMedium)stream.ReadByte();

            temp = new byte[5];
            stream.Read(temp, 0, temp.Length);
            FrameNumber = temp;

            Enc = (ExtendedLinkLayerEncryption)stream.ReadByte();
            // Everything left after the encryption byte becomes EncryptedData, so this header must
            // be the last thing read from the stream.
            var data = new byte[stream.Length - stream.Position];
            stream.Read(data, 0, data.Length);
            EncryptedData = data;
        }

        /// <summary>
        ///     Deccrypts the EXLL data
        /// </summary>
        /// <param name="key">the mounting key</param>
        /// <param name="m">the manufacturer bytes</param>
        /// <param name="a">the address bytes</param>
        /// <returns>the decrypted data on success; null on failure</returns>
        public byte[] Decrypt(byte[] key, byte[] m, byte[] a)
        {
            // Only AES-128 counter mode is handled. Any other Enc value returns null without
            // touching the key.
            if (Enc == ExtendedLinkLayerEncryption.Aes128Ctr)
            {
                // This 32-byte CMAC input needs m to have at least 2 bytes, a at least 4 and
                // EncryptedData at least 17. Shorter arrays throw IndexOutOfRangeException. The
                // first byte is 0x7A for Type1 and Type3, otherwise 0x7B.
                var allEncrytedData = new byte[]
                {
                    HeaderType == ExtendedLinkLayerHeaderType.Type1
                    || HeaderType == ExtendedLinkLayerHeaderType.Type3
                        ? (byte)0x7A
                        : (byte)0x7B,
                    CommunicationType,
                    m[0],
                    m[1],
                    a[0],
                    a[1],
                    a[2],
                    a[3],
                    Version,
                    (byte)DeviceType,
                    FrameNumber[0],
                    FrameNumber[1],
                    FrameNumber[2],
                    FrameNumber[3],
                    FrameNumber[4],
                    (byte)Enc,
                    EncryptedData[0],
                    EncryptedData[1],
                    EncryptedData[2],
                    EncryptedData[3],
                    EncryptedData[4],
                    EncryptedData[6],
                    EncryptedData[7],
                    EncryptedData[8],
                    EncryptedData[9],
                    EncryptedData[10],
                    EncryptedData[11],
                    EncryptedData[12],
                    EncryptedData[13],
                    EncryptedData[14],
                    EncryptedData[15],
                    EncryptedData[16]
                };

                // Zeroing positions 18 to 31 leaves only the bytes at positions 16 and 17
                // (EncryptedData[0] and [1]) in the CMAC input.
                for (int i = 0; i < 14; i++)
                {
                    allEncrytedData[i + 12 + 6] = 0x00;
                }

                // The first 8 CMAC bytes form the tag t from which the first keystream block is
                // derived.
                var t = Aes128.Cmac(key, allEncrytedData).Take(8).ToArray();

                byte[] a2Message = {
                    0x01,
                    m[0],
                    m[1],
                    a[0],
                    a[1],
                    a[2],
                    a[3],
                    Version,
                    (byte)DeviceType,
                    FrameNumber[0],
                    FrameNumber[1],
                    FrameNumber[2],
                    FrameNumber[3],
                    FrameNumber[4],
                    0x00,
                    0x00,
                    0x00,
                    t[0],
                    t[1],
                    t[2],
                    t[3],
                    t[4],
                    t[5],
                    t[6],
                    t[7]
                };

                // The result keys the first keystream block. Here the counter bytes are 00 00 00
                // and t is appended, while later blocks use a 4-byte counter and no tag.
                var ksmac = Aes128.Cmac(key, a2Message);

                byte[] ks;
                // With the default CBC mode and a zero IV, the first 16 output bytes are the AES
                // encryption of a zero block under ksmac. PKCS7 padding adds a second block, which
                // the XOR never reads because j stays below 16.
                using (var m128 = new System.Security.Cryptography.RijndaelManaged())
                using (var trans = m128.CreateEncryptor(ksmac, new byte[16]))
                using (var memStream = new MemoryStream())
                using (var cryptoStream = new System.Security.Cryptography.CryptoStream(memStream, trans, System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    cryptoStream.Write(new byte[16], 0, 16);
                    cryptoStream.FlushFinalBlock();
                    ks = memStream.ToArray();
                }

                var decoded = new byte[EncryptedData.Length];
                // Data is handled in 16-byte blocks, and the last block may be short: 37 bytes
                // give 16, 16 and 5.
                for (var i = 0; i < EncryptedData.Length; i += 16)
                {
                    int length;
                    if (EncryptedData.Length - i > 16)
                    {
                        length = 16;
                    }
                    else
                    {
                        length = EncryptedData.Length - i;
                    }

                    var m2 = new byte[length];
                    Array.Copy(EncryptedData, i, m2, 0, length);
                    // Each block is XORed with the keystream computed before it. Block 0 uses the
                    // tag-derived one, and later blocks use the one built at the end of the
                    // previous iteration.
                    var decoded2 = m2.Select((x, j) => (byte)(x ^ ks[j])).ToArray();
                    Array.Copy(decoded2, 0, decoded, i, length);
                    // The counter for the next block is i/16+1 in big-endian order. At i=32 it is
                    // 3, giving 00 00 00 03, and it keys the block starting at 48.
                    byte[] a2 = {
                        0x01,
                        m[0],
                        m[1],
                        a[0],
                        a[1],
                        a[2],
                        a[3],
                        Version,
                        (byte)DeviceType,
                        FrameNumber[0],
                        FrameNumber[1],
                        FrameNumber[2],
                        FrameNumber[3],
                        FrameNumber[4],
                        (byte)((i / 16 + 1) >> 24),
                        (byte)((i / 16 + 1) >> 16),
                        (byte)((i / 16 + 1) >> 8),
                        (byte)(i / 16 + 1)
                    };

                    ksmac = Aes128.Cmac(key, a2);

                    using (var m128 = new System.Security.Cryptography.RijndaelManaged())
                    using (var trans = m128.CreateEncryptor(ksmac, new byte[16]))
                    using (var memStream = new MemoryStream())
                    using (var cryptoStream = new System.Security.Cryptography.CryptoStream(memStream, trans, System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(new byte[16], 0, 16);
                        cryptoStream.FlushFinalBlock();
                        ks = memStream.ToArray();
                    }
                }

                return decoded;
            }

            // null means no supported encryption mode was set.
            return null;
        }
    }
}
