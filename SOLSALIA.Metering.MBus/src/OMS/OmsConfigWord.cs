namespace SOLSALIA.Metering.MBus.OMS
{
    /// <summary>
    /// Hilfsklasse für das Bestimmen des "Encryption Mode".
    /// </summary>
    public class OmsConfigWord
    {
        private ushort configWord;
        private byte extension;

        /// <summary>
        /// The word is little-endian: lsb 0x10 and msb 0x05 give 0x0510, where bits 8–11 hold 5 and
        /// bits 4–7 hold 1.
        /// </summary>
        public OmsConfigWord(byte lsbByte, byte msbByte)
        {
            configWord = (ushort)((msbByte << 8) | lsbByte);
        }

        /// <summary>
        /// Only KeyId and KeyDerivationFunction read the extension byte. Until this is called it is
        /// 0, so in Mode7 those return 0 rather than null.
        /// </summary>
        public void SetExtensionField(byte cfe)
        {
            extension = cfe;
        }

        /// <summary>
        /// Es wird festgelegt ob das Gerät in beide Richtungen Senden und/oder empfangen darf. 
        /// NOTE wenn bit 15 gesetzt ist dann muss Extension feld gesetzt sein, sonst ist der Wert nicht belegt 
        /// (so ist es in der EN14908-4 spezifiziert im abschnitt 6.11.1 figure 29) 
        /// </summary>
        /// <returns>Ist der Wert nicht verfügbar wird null geliefert.</returns>        
        public bool? BidirectionalCommunication
        {
            get
            {
                // Bits 13–15 carry these flags only in the unencrypted and Mode5 layouts; every
                // other mode reports null.
                switch (this.Mode) // siehe EN13757-4 Table 87 Page 123
                {
                    case OmsEncryptionMode.NoEncryption:
                    case OmsEncryptionMode.Mode5:
                        return (this.configWord & 0x8000) == 0x8000;
                }
                return null;
            }
        }

        /// <summary>
        /// Es wird festgelegt ob das Gerät Aktiv oder Passiv ist.
        /// NOTE wenn bit 14 gesetzt ist dann muss Extension feld gesetzt sein, sonst ist der Wert nicht belegt.
        /// </summary>
        /// <returns>Ist der Wert nicht verfügbar wird null geliefert.</returns>        
        public bool? Accessibility
        {
            get
            {
                switch (this.Mode) // siehe EN13757-4 Table 87 Page 123
                {
                    case OmsEncryptionMode.NoEncryption:
                    case OmsEncryptionMode.Mode5:
                        return (this.configWord & 0x4000) == 0x4000;
                }
                return null;
            }
        }

        /// <summary>
        /// Es wird festgelegt ob das Gerät Synchrone oder Asynchrone Daten übertragen wird 
        /// Enhanced Data Transfer (see 7.19) is only available in synchronous mode 
        /// NOTE wenn bit 13 gesetzt ist dann muss Extension feld gesetzt sein, sonst ist der Wert nicht belegt.
        /// </summary>
        /// <returns>Ist der Wert nicht verfügbar wird null geliefert.</returns>        
        public bool? Synchronous
        {
            get
            {
                switch (this.Mode) // siehe EN13757-4 Table 87 Page 123
                {
                    case OmsEncryptionMode.NoEncryption:
                    case OmsEncryptionMode.Mode5:
                        return (this.configWord & 0x2000) == 0x2000;
                }
                return null;
            }
        }

        /// <summary>
        /// Encryption Modus, gibt an wie die Daten verschlüsselt sind.
        /// </summary>
        public OmsEncryptionMode Mode
        {
            // Bits 8–11, so values 0 to 15. Every other property branches on this.
            get { return (OmsEncryptionMode)((this.configWord & 0x0F00) >> 8); }
        }

        /// <summary>
        /// Gibt die Länge der verschlüsselten Daten im Block an.
        /// </summary>
        public int NumberOfEncryptedBlocks
        {
            get
            {
                // Four bits (0–15) for no encryption, Mode5 and Mode7. Mode13 uses the whole low
                // byte (0–255), and any other mode gives 0. Example: low byte 0x30 gives 3 blocks,
                // or 48 in Mode13.
                switch (this.Mode) // siehe EN13757-4 Table 87 Page 123
                {
                    case OmsEncryptionMode.NoEncryption:
                    case OmsEncryptionMode.Mode5:
                    case OmsEncryptionMode.Mode7:
                        return (this.configWord & 0xF0) >> 4;
                    case OmsEncryptionMode.Mode13:
                        return (this.configWord & 0xFF);
                }
                return 0;
            }
        }

        /// <summary>
        /// Bestimmt wie die Antwort aufgebaut ist.
        /// N1: nur Application Error, EN13757-3:2013 Annex C1 (ContentOfTelegram)
        /// N2: nur Nutzdaten Page 119
        /// N3: nur Nutzdaten, wundanzeige, Errormeldungen Page 119
        /// N4: Alle daten Page 119
        /// NOTE
        /// Bei allen Modes außer Mode 5, 7 und 13  Bit 15 und 14 aus der "extended link layer" mit Werten >3. (siehe ZENNER 7n-Protokoll - MLRS SecureProtocoll02.pdf - page 4)        
        /// </summary>
        public MeterTelegramContents ContentOfTelegram
        {
            get
            {
                // The two content bits move with the mode: bits 2–3 for no encryption and Mode5,
                // bits 14–15 for Mode7 and Mode13. Other modes fall back to Standard.
                switch (this.Mode) // siehe EN13757-4 Table 87 Page 123
                {
                    case OmsEncryptionMode.NoEncryption:
                    case OmsEncryptionMode.Mode5:
                        return (MeterTelegramContents)((this.configWord & 0x0C) >> 2);
                    case OmsEncryptionMode.Mode7:
                    case OmsEncryptionMode.Mode13:
                        return (MeterTelegramContents)((this.configWord & 0xC000) >> 14);
                }
                return MeterTelegramContents.Standard;
            }
        }

        /// <summary>
        /// Anzahl der Hops, wie oft die Daten weitergeleitet werden. T.49 ff.
        /// NOTE siehe auch 6.11.3 figure 34
        /// </summary>        
        public int? HopCounter
        {
            get
            {
                // Bits 0–1, so 0 to 3 hops; null outside the unencrypted and Mode5 layouts.
                switch (this.Mode) // siehe EN13757-4 Table 87 Page 123
                {
                    case OmsEncryptionMode.NoEncryption:
                    case OmsEncryptionMode.Mode5:
                        return this.configWord & 0x03;
                }
                return null;
            }
        }

        /// <summary>
        /// Key ID für den verwendeten AES Schlüssel.
        /// </summary>
        public byte? KeyId
        {
            get
            {
                // Low nibble of the extension byte, 0 to 15, in Mode7 only.
                switch (this.Mode) // EN13757-4 Table 89 Page 129
                {
                    case OmsEncryptionMode.Mode7:
                        return (byte)(this.extension & 0x0F);
                }
                return null;
            }
        }

        /// <summary>
        /// Key Derivation Function for AES py page 130
        /// </summary>
        public byte? KeyDerivationFunction
        {
            get
            {
                // Bits 4–5 of the extension byte, 0 to 3, in Mode7 only.
                switch (this.Mode) // EN13757-4 Table 89 Page 129
                {
                    case OmsEncryptionMode.Mode7:
                        return (byte)((this.extension & 0x30) >> 4);
                }
                return null;
            }
        }
        /// <summary>
        /// True only for Mode7 and Mode13.
        /// </summary>
        public bool HasExtensionField
        {
            get
            {
                switch (this.Mode) //EN13757-4 Table 87 Page 123
                {
                    case OmsEncryptionMode.Mode7:
                    case OmsEncryptionMode.Mode13:
                        return true;
                }
                return false;
            }
        }
    }
}
