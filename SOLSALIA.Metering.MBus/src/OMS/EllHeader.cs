using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using SOLSALIA.Metering.MBus.Utils;

namespace SOLSALIA.Metering.MBus.OMS
{
    /// <summary>
    /// Header die vor einer eventuell verschlüsselten "Application Layer" steht lt. OMS.
    /// </summary>
    public class EllHeader : IFrameHeader
    {
        /// <summary>
        /// Control Information (CI) field.
        /// </summary>
        public byte ControlInformationField { get; set; }

        /// <summary>
        /// Verschlüsselter Inhalt (TPL-Header + Payload).
        /// </summary>
        public byte[] EncryptedData { get; set; }

        /// <summary>
        /// Typ 1 bis 4
        /// </summary>
        public ExtendedLinkLayerHeaderType Type { get; set; }

        /// <summary>
        /// Der Wert von Encryption ist abhängig von Communication Control Field (Bit 5 und 6).
        /// </summary>
        public ExtendedLinkLayerEncryption Enc { get; set; }

        public bool Bidirectional { get; set; }
        public bool ResponseDelay { get; set; }
        public bool Synchronized { get; set; }
        public bool Hop { get; set; }
        public bool Priority { get; set; }
        public bool Reachability { get; set; }
        public bool RepeatedAccess { get; set; }

        /// <summary>
        /// Kombination aus Communication-Feldern wie zB. RepeatedAccess, Reachbility, etc.
        /// </summary>
        public byte CC { get; set; }

        /// <summary>
        /// Zugriff Devicen (Slaves)
        /// </summary>
        public byte ACC { get; set; }

        /// <summary>
        /// Security Protocol Design Information (nur bei Header Typ 2 bis 4).
        /// </summary>
        public uint SN { get; set; }

        public byte CI { get; set; }

        /// <summary>
        /// Manufacturer code (nur im Header Typ 3 enthalten) (Wird zur Berechnung bei Enc = 0x1 benötigt) - 2 Byte
        /// </summary>
        public byte[] Manufacturer { get; set; }

        /// <summary>
        /// Serial number (nur im Header Typ 3 enthalten) (Wird zur Berechnung bei Enc = 0x1 benötigt) - 4 Byte
        /// </summary>
        public byte[] Ident { get; set; }

        /// <summary>
        /// Version (nur im Header Typ 3 enthalten) (Wird zur Berechnung bei Enc = 0x1 benötigt) - 1 Byte
        /// </summary>
        public byte Version { get; set; }

        /// <summary>
        /// Medium (nur im Header Typ 3 enthalten) (Wird zur Berechnung bei Enc = 0x1 benötigt) - 1 Byte
        /// </summary>
        public MBusMedium DeviceType { get; set; }

        /// <summary>
        /// Betriebszeit im Minuten.
        /// </summary>
        public uint OperatingTime { get; set; }

        /// <summary>
        /// Session Feld.
        /// </summary>
        public uint Session { get; set; }

        /// <summary>
        /// Prüft ob es sich um einen ELL Header handelt.
        /// </summary>
        /// <param name="ci">Control Information vom vorher gelesen Blockpräfix.</param>
        /// <returns>True, wenn es sich um einen ELL Header handelt.</returns>
        public static bool IsEllHeader(byte ci)
        {
            // Accepts the CI range 0x8C to 0x8F inclusive; any other value makes Read throw.
            return ci >= 0x8C && ci <= 0x8F;
        }

        /// <summary>
        /// Lesen vom ELL Header.
        /// </summary>
        /// <param name="ci">Konkrete CI Wert.</param>
        /// <param name="stream">Stelle im Stream von der der Header gelesen werden soll.</param>
        public void Read(byte ci, MemoryStream stream)
        {
            if (!IsEllHeader(ci))
            {
                throw new ArgumentException($"CI = {ci:X2} not supported for ELL");
            }

            ControlInformationField = ci;
            // The CI byte is cast straight to the header type, so the comparisons below only match
            // if the enum members carry the CI values.
            Type = (ExtendedLinkLayerHeaderType)ci;
            // CC and ACC are read for every type, and Type1 ends after them.
            CC = (byte)stream.ReadByte();

            RepeatedAccess = (CC & 0x02) > 0; // 1: secondary access permitted, 0: Access not permitted
            Reachability = (CC & 0x04) > 0;   // 1: Asking for transceiver reachability, 0: No action needed
            Priority = (CC & 0x08) > 0;       // 1: alarm / 0: normal
            Hop = (CC & 0x10) > 0;            // page 112                                        
            Synchronized = (CC & 0x20) > 0;   // 1: dedected / 0: missed
            ResponseDelay = (CC & 0x40) > 0;  // page 113
            Bidirectional = (CC & 0x80) > 0;  // 1: Communication Direction slave to meter, 0: Communication Direction Meter to device

            ACC = (byte)stream.ReadByte();

            if (Type == ExtendedLinkLayerHeaderType.Type1)
            {
                return;
            }

            // Type2 goes directly to SN and the encrypted data. Every other type first reads eight
            // address bytes (manufacturer, ident, version, medium). Type3 stops after those, and
            // the remaining types continue with SN.
            if (Type == ExtendedLinkLayerHeaderType.Type2)
            {
                ReadEncryptedData(stream);
            }
            else
            {
                Manufacturer = stream.ReadBytes(2);
                Ident = stream.ReadBytes(4);
                Version = (byte)stream.ReadByte();
                DeviceType = (MBusMedium)stream.ReadByte();

                if (Type == ExtendedLinkLayerHeaderType.Type3)
                {
                    return;
                }

                ReadEncryptedData(stream);
            }
        }

        private void ReadEncryptedData(MemoryStream stream)
        {
            // SN is read little-endian and split: bits 29–31 are Enc, bits 4–28 the operating
            // time, bits 0–3 the session. Example: SN = 0x20000015 gives Enc = 1, OperatingTime =
            // 1, Session = 5.
            SN = stream.ReadUInt();
            Enc = (ExtendedLinkLayerEncryption)((SN & 0xE0000000) >> 29);
            OperatingTime = (SN & 0x1FFFFFF0) >> 4;
            Session = SN & 0xF;

            // All bytes up to the end of the stream are taken as ciphertext, so the ELL payload
            // must be the last part of the stream.
            var encryptedData = new byte[stream.Length - stream.Position];
            stream.Read(encryptedData, 0, encryptedData.Length);
            EncryptedData = encryptedData;
        }

        /// <summary>
        /// Entschlüsseln der Nutzdaten.
        /// Rückgabe der entschlüsselten Daten ohne CRC.
        /// </summary>
        /// <param name="key">Dekryptionsschlüssel.</param>
        /// <param name="manufacturer">Für IV.</param>
        /// <param name="ident">Für IV.</param>
        /// <returns>Ist der CRC falsch wird null geliefert.</returns>
        /// <remarks>Im ELL Block #3 ist das Vehicle Field mitcodiert.</remarks>
        public byte[] Decrypt(byte[] key, byte[] manufacturer, byte[] ident)
        {
            // Valid only after Read has run ReadEncryptedData; otherwise EncryptedData is null.
            // manufacturer needs at least 2 bytes and ident at least 6, or building the counter
            // block throws.
            var data = new byte[EncryptedData.Length];
            // The 16-byte counter block holds the manufacturer bytes, six ident bytes, CC with
            // bits 0x10 and 0x02 cleared, SN little-endian, and three counter bytes.
            var initV = new byte[]
            {
                manufacturer[0],
                manufacturer[1],
                ident[0],
                ident[1],
                ident[2],
                ident[3],
                ident[4],
                ident[5],
                (byte)(CC & 0xed),
                (byte)(SN & 0xFF),
                (byte)((SN & 0xFF00) >> 8),
                (byte)((SN & 0xFF0000) >> 16),
                (byte)((SN & 0xFF000000) >> 24),
                0, // hier wird 0-15 (Block nummer) hochgezählt)
                0, // für Mode 13 (vom 16. Block wird die Blocknummer in ternären gewandelt)
                0
            };

            // The keystream comes from encrypting the counter block in ECB mode and XOR-ing it
            // with the ciphertext. That is why an encryptor is used even for decryption and no
            // padding is needed. A short final block uses only as many keystream bytes as remain.
            // The key is expected to be 16 bytes.
            var aesManaged = new RijndaelManaged();

            aesManaged.Mode = CipherMode.ECB;
            aesManaged.Padding = PaddingMode.None;
            aesManaged.KeySize = 128;
            aesManaged.Key = key;

            // n-Blöcke entschlüsseln
            for (int i = 0; i < EncryptedData.Length;)
            {
                using (var encryptor = aesManaged.CreateEncryptor(aesManaged.Key, aesManaged.IV))
                {
                    var IVencBuffer = new byte[16];
                    encryptor.TransformBlock(initV, 0, initV.Length, IVencBuffer, 0);
                    for (var x = 0; x < 16 && i < EncryptedData.Length; x++, i++)
                    {
                        data[i] = (byte)(EncryptedData[i] ^ IVencBuffer[x]);
                    }
                }

                // Only the last counter byte advances, once per 16-byte block.
                initV[15]++;
            }

            // CRC prüfen
            var crcCalc = Crc16.Calc(data.Skip(2));
            // The first two decrypted bytes hold the CRC little-endian, computed over everything
            // after them. Fewer than two decrypted bytes throw here.
            var crcMessage = (ushort)((data[1] << 8) | data[0]);

            if (crcCalc != crcMessage)
            {
                return null;
            }

            // On a match the two CRC bytes are stripped. A mismatch returns null, which is also
            // what a wrong key normally produces.
            return data.Skip(2).ToArray();
        }
    }
}
