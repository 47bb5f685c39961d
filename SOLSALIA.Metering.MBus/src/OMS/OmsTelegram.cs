/*
 * Parses an OMS telegram in layers. SetData reads the data link header first, then reads one layer
 * header per control-information byte into the private layer fields. An unencrypted payload is
 * parsed into VariableDataBlocks straight away. An encrypted one is left for Decrypt, which
 * chooses the extended-link-layer, mode 5 or mode 7 path from those fields and then parses the
 * plaintext. SetData must therefore run before Decrypt, and the public properties fall back to
 * defaults while a layer field is still null.
 */
using SOLSALIA.Metering.MBus.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SOLSALIA.Metering.MBus.OMS
{
    /// <summary>
    ///     An OMS telegram
    /// </summary>
    public class OmsTelegram : IMBusTelegram
    {
        /// <summary>
        ///     The verification bytes of an encrypted data block
        /// </summary>
        private const byte EncryptionVerification = 0x2F;

        /// <summary>
        ///     Data link layer (DLL)
        /// </summary>
        private DllHeader dataLinkLayer;

        /// <summary>
        ///     Query Extended Link Layer(EXTLL)
        /// </summary>
        private EllHeader extendedLinkLayer;

        /// <summary>
        ///     Query Authentication and Fragmentation Layer(AFL)
        /// </summary>
        private AflHeader authentificationFragmentationLayer;

        /// <summary>
        ///     Query Transport Layer(TPL)
        /// </summary>
        private TplHeader transportLayer;

        /// <summary>
        ///     Query Application Layer(APL)
        /// </summary>
        private AplHeader applicationLayer;

        /// <summary>
        ///     Constructor
        /// </summary>
        public OmsTelegram()
        {
        }

        /// <summary>
        ///     Gets the manufacturer
        /// </summary>
        public string Manufacturer => dataLinkLayer?.Manufacturer;

        /// <summary>
        ///     Gets the identification number
        /// </summary>
        public uint IdentNumber => dataLinkLayer?.Ident ?? 0;

        /// <summary>
        ///     Gets the meter version
        /// </summary>
        public byte Version => dataLinkLayer?.Version ?? 0x00;

        /// <summary>
        ///     Gets the device type (DLL)
        /// </summary>
        public MBusMedium DeviceType => dataLinkLayer?.DeviceType ?? MBusMedium.Others;

        /// <summary>
        ///     Gets the meter medium (TPL)
        /// </summary>
        public MBusMedium MeterMedium => transportLayer?.DeviceType ?? 0;

        /// <summary>
        ///     Gets the medium
        /// </summary>
        public MBusMedium Medium => DeviceType;

        /// <summary>
        ///     Gets the variable data block
        /// </summary>
        public List<VariableDataBlock> VariableDataBlocks { get; } = new List<VariableDataBlock>();

        /// <summary>
        ///     Queries the telegram
        /// </summary>
        /// <param name="rawData">the raw aata</param>
        /// <returns>true on success</returns>
        public bool SetData(IList<byte> rawData)
        {
            // Split into blocks
            var ms = new MemoryStream(rawData.ToArray());
            // The data link header has no control-information byte in front of it, so it is read
            // first. That leaves the stream positioned on the first CI byte.
            dataLinkLayer = new DllHeader();
            dataLinkLayer.Read(ms);
            // ReadHeaders fills only the layer fields whose CI bytes occur. A field for a layer
            // that never appears stays null.
            if (!ReadHeaders(ms))
            {
                return false;
            }

            // The payload is not parsed here. VariableDataBlocks stays empty on a fresh instance
            // until Decrypt succeeds, and true tells the caller to go on to Decrypt.
            if (IsEncrypted)
            {
                return true;
            }

            // Transport-layer data wins over application-layer data. TplHeader leaves Data null
            // for CI 0x8A and 0x8B, so in those cases the application layer is used instead.
            var dataBlocks = transportLayer?.Data ?? applicationLayer?.Data;
            if (dataBlocks == null)
            {
                return false;
            }

            // When the payload starts with 0x2F, two bytes are skipped. For example, 2F 2F 04 …
            // begins parsing at index 2.
            ParseApplicationData(dataBlocks, dataBlocks.Length > 0 && dataBlocks[0] == EncryptionVerification ? 2 : 0);
            return true;
        }

        /// <summary>
        ///     Reads the headers
        /// </summary>
        /// <param name="ms">the telegram stream</param>
        /// <returns></returns>
        private bool ReadHeaders(MemoryStream ms)
        {
            // Each pass consumes one CI byte. A byte that matches no header type is dropped
            // silently, and the byte after it is treated as the next CI. A repeated header type
            // replaces the earlier object, and because TplHeader.Read swallows the rest of the
            // stream as Data, a transport header normally ends the loop.
            while (ms.HaseMoreData())
            {
                var ci = (byte)ms.ReadByte();
                if (EllHeader.IsEllHeader(ci))
                {
                    extendedLinkLayer = new EllHeader();
                    extendedLinkLayer.Read(ci, ms);
                }
                else if (AflHeader.IsAflHeader(ci))
                {
                    authentificationFragmentationLayer = new AflHeader();
                    authentificationFragmentationLayer.Read(ci, ms);
                }
                else if (TplHeader.IsTplHeader(ci))
                {
                    transportLayer = new TplHeader();
                    transportLayer.Read(ci, ms);
                }
                else if (AplHeader.IsAplHeader(ci))
                {
                    applicationLayer = new AplHeader();
                    applicationLayer.Read(ci, ms);
                }
            }

            return true;
        }

        /// <summary>
        ///     Gets the meter status
        /// </summary>
        public MBusStatus MeterStatus => transportLayer == null ? 0 : (MBusStatus)transportLayer.Status;

        /// <summary>
        ///     Gets a value indecating whether the telegram is encrypted
        /// </summary>
        public bool IsEncrypted
        {
            get
            {
                // Any Enc value other than None counts as encrypted, and this check comes before
                // the transport layer's.
                if (extendedLinkLayer != null && extendedLinkLayer.Enc != ExtendedLinkLayerEncryption.None)
                {
                    return true;
                }

                // Any nonzero transport mode counts as encrypted, including mode 4 and mode 13,
                // which Decrypt cannot handle.
                if (transportLayer != null && transportLayer.ConfigurationField.Mode != 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        ///     Gets the encryption mode
        /// </summary>
        public EncryptionMode EncryptionMode
        {
            get
            {
                if (!IsEncrypted)
                {
                    return EncryptionMode.None;
                }

                // An encrypted extended link layer is reported as En13757 whatever the transport
                // layer says.
                if (extendedLinkLayer != null && extendedLinkLayer.Enc != 0)
                {
                    return EncryptionMode.En13757;
                }

                if (transportLayer != null)
                {
                    switch (transportLayer.ConfigurationField.Mode)
                    {
                        case OmsEncryptionMode.NoEncryption:
                            return EncryptionMode.None;
                        case OmsEncryptionMode.Mode4:
                            return EncryptionMode.OmsSecurityMode4;
                        case OmsEncryptionMode.Mode5:
                            return EncryptionMode.OmsSecurityMode5;
                        case OmsEncryptionMode.Mode7:
                            return EncryptionMode.OmsSecurityMode7;
                        case OmsEncryptionMode.Mode13:
                            return EncryptionMode.OmsSecurityMode13;
                        // Any other nonzero mode value maps to Unknown.
                        default:
                            return EncryptionMode.Unknown;
                    }
                }

                return EncryptionMode.Unknown;
            }
        }

        /// <summary>
        ///     Decrypts the telegram
        /// </summary>
        /// <param name="key">the key</param>
        /// <returns>true on success</returns>
        public bool Decrypt(byte[] key)
        {
            // An unencrypted telegram needs no key. SetData has already parsed it, so true is
            // returned without changing anything.
            if (!IsEncrypted)
            {
                return true;
            }

            // When the extended link layer captured data, its decryption is used whatever the
            // transport mode is.
            if (extendedLinkLayer?.EncryptedData != null)
            {
                return DecryptExtendedLinkLayerFrame(key);
            }

            // Without a transport layer there is no mode to choose from.
            if (transportLayer == null)
            {
                return false;
            }

            switch (transportLayer.ConfigurationField.Mode)
            {
                // Mode 4 is recognised but not decrypted, so the call reports failure.
                case OmsEncryptionMode.Mode4:
                    return false;
                case OmsEncryptionMode.Mode5:
                    return DecryptOmsMode5(key);
                case OmsEncryptionMode.Mode7:
                    // Mode 7 reads the message counter and MAC from the authentication layer, so
                    // it fails early when that layer was absent.
                    return authentificationFragmentationLayer != null && DecryptOmsMode7(key);
                default:
                    return false;
            }
        }

        /// <summary>
        ///     Decrypts using mode 7
        /// </summary>
        /// <param name="key">the key</param>
        /// <returns>true on success</returns>
        private bool DecryptOmsMode7(byte[] key)
        {
            int index;
            byte[] allRawData;
            // The MAC input is laid out as the message control field (1 byte), the message counter
            // (4 bytes), the optional message length (2 bytes), the transport header including its
            // CI byte, and then the transport data. For example, a 5-byte header with 32 data
            // bytes gives 42 bytes, or 44 with the length field; index marks where the header copy
            // begins.
            if (authentificationFragmentationLayer.MessageLengthInMessagePresent)
            {
                allRawData = new byte[
                    transportLayer.HeaderData.Length
                    + transportLayer.Data.Length
                    + 1
                    + 4
                    + 2];
                index = 7;
            }
            else
            {
                allRawData = new byte[
                    transportLayer.HeaderData.Length
                    + transportLayer.Data.Length
                    + 1
                    + 4];
                index = 5;
            }

            allRawData[0] = authentificationFragmentationLayer.MessageControlField;
            allRawData[1] = authentificationFragmentationLayer.MessageCounter[0];
            allRawData[2] = authentificationFragmentationLayer.MessageCounter[1];
            allRawData[3] = authentificationFragmentationLayer.MessageCounter[2];
            allRawData[4] = authentificationFragmentationLayer.MessageCounter[3];
            if (authentificationFragmentationLayer.MessageLengthInMessagePresent)
            {
                allRawData[5] = authentificationFragmentationLayer.MessageLengthField[0];
                allRawData[6] = authentificationFragmentationLayer.MessageLengthField[1];
            }

            Array.Copy(transportLayer.HeaderData, 0, allRawData, index, transportLayer.HeaderData.Length);
            Array.Copy(transportLayer.Data, 0, allRawData, index + transportLayer.HeaderData.Length, transportLayer.Data.Length);

            // This 16-byte block is the 0x01 marker, the 4 counter bytes, the first 4 DLL address
            // bytes and seven 0x07 fill bytes. The marker byte is what separates the MAC key from
            // the encryption key derived below.
            var initialCounter = new byte[]
                {
                    (byte)0x01,
                    authentificationFragmentationLayer.MessageCounter[0],
                    authentificationFragmentationLayer.MessageCounter[1],
                    authentificationFragmentationLayer.MessageCounter[2],
                    authentificationFragmentationLayer.MessageCounter[3],
                    dataLinkLayer.AddressField[0],
                    dataLinkLayer.AddressField[1],
                    dataLinkLayer.AddressField[2],
                    dataLinkLayer.AddressField[3],
                    0x07,
                    0x07,
                    0x07,
                    0x07,
                    0x07,
                    0x07,
                    0x07
                };

            // The key is first run through CMAC over the counter block to get a MAC key. That
            // derived key then authenticates the assembled bytes.
            var mac1 = Common.Crypto.Aes128.Cmac(
                Common.Crypto.Aes128.Cmac(key, initialCounter),
                allRawData);

            // Only the first MAC.Length bytes of the computed CMAC are compared. A mismatch fails
            // before any decryption takes place.
            if (!mac1.Take(authentificationFragmentationLayer.MAC.Length).SequenceEqual(authentificationFragmentationLayer.MAC))
            {
                return false;
            }

            // This must follow the MAC computation, because it mutates the shared block. With the
            // marker set to 0, the CMAC yields the encryption key.
            initialCounter[0] = 0;
            var mac2 = Common.Crypto.Aes128.Cmac(key, initialCounter);
            // Decryption runs in CBC mode with an all-zero IV over the number of blocks given in
            // the configuration field.
            var decryptedData = DecryptData(
                transportLayer.Data,
                mac2,
                new byte[0x10],
                transportLayer.ConfigurationField.NumberOfEncryptedBlocks);

            // Two cases fail here: an empty result, which means decryption threw, and a first byte
            // other than 0x2F, which is how a wrong key shows up after a MAC match.
            if (decryptedData.Count == 0 || decryptedData[0] != EncryptionVerification)
            {
                return false;
            }

            ParseApplicationData(decryptedData, 2);
            return true;
        }

        /// <summary>
        ///     Decrypts using mode 5
        /// </summary>
        /// <param name="key">the key</param>
        /// <returns>true on success</returns>
        private bool DecryptOmsMode5(byte[] key)
        {
            // The 16-byte IV is the 2 manufacturer bytes, 6 DLL address bytes and the access
            // number repeated eight times. The DLL address field therefore needs at least six
            // bytes here, against four in mode 7.
            var decryptedData = DecryptData(
                transportLayer.Data,
                key,
                new[]
                {
                    dataLinkLayer.ManufacturerField[0],
                    dataLinkLayer.ManufacturerField[1],
                    dataLinkLayer.AddressField[0],
                    dataLinkLayer.AddressField[1],
                    dataLinkLayer.AddressField[2],
                    dataLinkLayer.AddressField[3],
                    dataLinkLayer.AddressField[4],
                    dataLinkLayer.AddressField[5],
                    transportLayer.AccessNumber,
                    transportLayer.AccessNumber,
                    transportLayer.AccessNumber,
                    transportLayer.AccessNumber,
                    transportLayer.AccessNumber,
                    transportLayer.AccessNumber,
                    transportLayer.AccessNumber,
                    transportLayer.AccessNumber
                },
                transportLayer.ConfigurationField.NumberOfEncryptedBlocks);

            // An empty list comes back when decryption threw, or when there were no blocks and no
            // data at all.
            if (decryptedData.Count == 0)
            {
                return false;
            }

            // Unlike mode 7, the 0x2F marker is optional here. With it two bytes are skipped, and
            // without it parsing starts at byte 0.
            ParseApplicationData(decryptedData, decryptedData[0] == EncryptionVerification ? 2 : 0);
            return true;
        }

        /// <summary>
        ///     Decrypts data using AES128–CBC mode with the given parameters
        /// </summary>
        /// <param name="encryptedData">the encrypted data</param>
        /// <param name="key">the key</param>
        /// <param name="initializationVector">the initialization vector</param>
        /// <param name="numberOfEncryptedBlocks">the number of encrypted blocks</param>
        /// <returns>the decrypted data</returns>
        private List<byte> DecryptData(byte[] encryptedData, byte[] key, byte[] initializationVector, int numberOfEncryptedBlocks)
        {
            List<byte> decrypted = new List<byte>();

            // With zero or fewer blocks, decryption is skipped and the whole input passes through
            // unchanged via the tail copy below.
            if (numberOfEncryptedBlocks > 0)
            {
                try
                {
                    var rij = new System.Security.Cryptography.RijndaelManaged();
                    rij.Mode = System.Security.Cryptography.CipherMode.CBC;
                    rij.Padding = System.Security.Cryptography.PaddingMode.None;
                    rij.KeySize = 128;
                    // A key that is not a valid AES size throws here. The catch turns that into an
                    // empty result.
                    rij.Key = key;
                    rij.IV = initializationVector;

                    using (var trans = rij.CreateDecryptor(rij.Key, rij.IV))
                    using (var encryptedStream = new MemoryStream(encryptedData))
                    using (var cryptoStream = new System.Security.Cryptography.CryptoStream(
                        encryptedStream,
                        trans,
                        System.Security.Cryptography.CryptoStreamMode.Read))
                    {
                        var block = new byte[16];
                        // Each pass appends a full 16-byte block, so 2 blocks give 32 decrypted
                        // bytes.
                        for (int i = 0; i < numberOfEncryptedBlocks; i++)
                        {
                            // ReSharper disable once MustUseReturnValue
                            cryptoStream.Read(block, 0, block.Length);
                            decrypted.AddRange(block);
                        }

                        encryptedStream.Close();
                        cryptoStream.Close();
                    }
                }
                catch
                {
                    // Any failure returns an empty list, which every caller treats as a failed
                    // decryption.
                    return new List<byte>();
                }
            }

            // Unencrypted half block at the end, like in CBC mode
            if (encryptedData.Length - decrypted.Count > 0)
            {
                // Bytes after the decrypted blocks are appended unchanged. For example, 40 input
                // bytes with 2 blocks give 32 decrypted bytes plus 8 plain ones.
                decrypted.AddRange(encryptedData.Skip(decrypted.Count));
            }

            return decrypted;
        }

        /// <summary>
        ///     Decrypts an extended link layer (EXLL) frame
        /// </summary>
        /// <param name="key">the key</param>
        /// <returns>true on success</returns>
        private bool DecryptExtendedLinkLayerFrame(byte[] key)
        {
            // The DLL manufacturer and address bytes go into the extended-layer decryption. A null
            // result means it did not decrypt.
            var decryptedData = extendedLinkLayer.Decrypt(key, dataLinkLayer.ManufacturerField, dataLinkLayer.AddressField);
            if (decryptedData == null)
            {
                return false;
            }

            var ms = new MemoryStream(decryptedData);
            // The plaintext is read as a new chain of layer headers, which replaces the fields of
            // any layer found in it. A layer absent from the plaintext keeps whatever SetData
            // stored.
            if (!ReadHeaders(ms))
            {
                return false;
            }

            var dataBlocks = transportLayer?.Data ?? applicationLayer?.Data;
            if (dataBlocks == null)
            {
                return false;
            }

            // Parsing starts at byte 0 here, with no check for a leading 0x2F.
            ParseApplicationData(dataBlocks, 0);
            return true;
        }

        /// <summary>
        ///     Queries the application data
        /// </summary>
        /// <param name="data">the data blocks to parse</param>
        /// <param name="start">the start</param>
        private void ParseApplicationData(IList<byte> data, int start)
        {
            // The list is cleared so that a parse after Decrypt, or a repeated call, does not pile
            // up blocks.
            VariableDataBlocks.Clear();
            var start2 = start;
            // The loop runs only while at least two bytes remain, so a single trailing byte is
            // never parsed as a block.
            while (start2 < data.Count - 1)
            {
                // A 0x2F byte at a block boundary ends parsing, and everything after it is
                // ignored.
                if (data[start2] == EncryptionVerification)
                {
                    break;
                }

                var vdb = new VariableDataBlock(true);
                // Parse returns the number of bytes consumed. A result of 0 stops the loop, which
                // otherwise would never advance.
                var count = vdb.Parse(data, start2);
                if (count == 0)
                {
                    break;
                }

                start2 += count;
                // Blocks of type NoData are stepped over but not kept.
                if (vdb.DataInfoField.TypeLength == TypeLength.NoData)
                {
                    continue;
                }

                VariableDataBlocks.Add(vdb);
            }
        }
    }
}
