namespace SOLSALIA.Metering.MBus.OMS
{
    /// <summary>
    ///     Known encryption modes of the OMS standard
    /// </summary>
    public enum OmsEncryptionMode
    {
        /// <summary>
        ///     The telegram is not encrypted.
        /// </summary>
        NoEncryption = 0x00,

        /// <summary>
        ///     Security Mode 4 defined in EN 13757-7. Some more information is given by Annex H.
        /// </summary>
        Mode4 = 0x04,

        /// <summary>
        ///     Security Mode 5 defined in EN 13757-7. Detailed information in Annex H.
        /// </summary>
        Mode5 = 0x05,

        /// <summary>
        ///     Security mode 7 defined in EN 13757-7. Detailed information is given in Annex K.
        /// </summary>
        Mode7 = 0x07,

        /// <summary>
        ///     Security mode 13 defined in the companion standard. This security mode is used within the company specific standards. <br />
        ///     This means the field is interpreted on the receiver side only (e.g. MUC).
        /// </summary>
        Mode13 = 0x0D,
    }

    /// <summary>
    ///     Defines authentication types <br />
    ///     9.8.2 Authentication Methods
    /// </summary>
    public enum AuthenticationType : byte
    {
        /// <summary>
        ///     No authentication
        /// </summary>
        None = 0x0,

        /// <summary>
        ///     AES with CMAC 128Bit and 4 byte MAC
        /// </summary>
        CmacAes128Mac4 = 0x04,

        /// <summary>
        ///     AES with CMAC 128Bit and 8 byte MAC
        /// </summary>
        CmacAes128Mac8 = 0x05,

        /// <summary>
        ///     AES with CMAC 128Bit and 12 byte MAC
        /// </summary>
        CmacAes128Mac12 = 0x06,

        /// <summary>
        ///     AES with CMAC 128Bit and 16 byte MAC
        /// </summary>
        CmacAes128Mac16 = 0x07
    }

    /// <summary>
    ///     Encryption modes as described in sections 9.8.1 and 9.8.2 of the OMS white paper
    /// </summary>
    public enum EncryptionMode
    {
        /// <summary>
        ///     9.8.1.1 Default OMS communication / No encryption / [OMS-White-Paper]
        /// </summary>
        None = 0,

        /// <summary>
        ///     Encryption according to EN 13757-3
        /// </summary>
        En13757 = 1,

        /// <summary>
        /// 9.8.1.2 Static Initialization Vector / MODE 4 / [OMS-White-Paper]
        /// </summary>
        OmsSecurityMode4 = 2,

        /// <summary>
        /// 9.8.1.3 Dynamic Initialization Vector / MODE 5 / [OMS-White-Paper]
        /// </summary>
        OmsSecurityMode5 = 3,

        /// <summary>
        /// 9.8.1.4 AES Counter Mode /MODE 7 / [OMS-White-Paper]
        /// </summary>
        OmsSecurityMode7 = 4,

        /// <summary>
        /// 9.8.1.5 Company Specific Encryption / MODE 13 / [OMS-White-Paper]
        /// </summary>
        OmsSecurityMode13 = 5,

        /// <summary>
        ///     Unkown or undefined encryption mode
        /// </summary>
        Unknown = 6,
    }

    /// <summary>
    ///     The frame header interface
    /// </summary>
    public interface IFrameHeader
    {
        /// <summary>
        ///     Gets the control information (CI)
        /// </summary>
        byte ControlInformationField { get; }

        /// <summary>
        ///     Reads the header
        /// </summary>
        /// <param name="ci">the value</param>
        /// <param name="stream">the telegram stream</param>
        void Read(byte ci, System.IO.MemoryStream stream);
    }

    /// <summary>
    ///     Meter telegram content field
    /// </summary>
    public enum MeterTelegramContents
    {
        /// <summary>
        ///     Standard frame
        /// </summary>
        Standard = 0,

        /// <summary>
        ///     Signed
        /// </summary>
        Signed = 1,

        /// <summary>
        ///     Static
        /// </summary>
        Static = 2,

        /// <summary>
        ///     Reserved
        /// </summary>
        Reserved = 3,
    }
}
