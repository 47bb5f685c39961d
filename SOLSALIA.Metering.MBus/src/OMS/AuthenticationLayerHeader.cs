using System;
using System.IO;

namespace SOLSALIA.Metering.MBus.OMS
{
    /// <summary>
    ///     Declares possible values for the messge control field of an OMS header
    /// </summary>
    [Flags]
    public enum AflMessageControlField : byte
    {
        /// <summary>
        ///     Initialization Vector field (MCF) is present
        /// </summary>
        IvMcf = 0x01,

        /// <summary>
        ///     Key Information field (KIF) is present
        /// </summary>
        Kif = 0x02,

        /// <summary>
        ///     Message Message Length (AFL.ML) field is present
        /// </summary>
        MessageLength = 0x04,
    }

    /// <summary>
    ///     OMS Authentification and Fragmentation header (AFL)
    ///     Note: Authentification only
    /// </summary>
    public class AuthenticationLayerHeader : IFrameHeader
    {
        /// <summary>
        ///     Gets/sets the message control field
        /// </summary>
        public byte MessageControlField { get; set; }

        /// <summary>
        ///     Gets/sets the message counter
        /// </summary>
        public byte[] MessageCounter { get; set; }

        /// <summary>
        ///     Gets/sets the message length field
        /// </summary>
        public byte[] MessageLengthField { get; set; }

        /// <summary>
        /// Gets a value indicating whether the message contains the length
        /// </summary>
        public bool MessageLengthInMessagePresent { get; private set; }

        /// <summary>
        ///     Gets/sets the MAC
        /// </summary>
        public byte[] MAC { get; set; }

        /// <summary>
        ///     Queries whether a byte is a valid AFL header
        /// </summary>
        /// <param name="ci">the value</param>
        /// <returns>true on success</returns>
        public static bool IsAflHeader(byte ci)
        {
            return ci == 0x90;
        }

        /// <summary>
        ///     Gets/sets the CI field
        /// </summary>
        public byte ControlInformationField { get; private set; }

        /// <summary>
        ///     Reads packet data
        /// </summary>
        /// <param name="ci">the value</param>
        /// <param name="stream">the telegram stream</param>
        public void Read(byte ci, MemoryStream stream)
        {
            // Only CI 0x90 is accepted; any other value throws before the stream is read, so the
            // position is left unchanged.
            if (!IsAflHeader(ci))
            {
                throw new ArgumentException(string.Format("CI={0:X2} not supported for AFL", ci));
            }

            ControlInformationField = ci;
            MessageControlField = (byte)stream.ReadByte();

            // Fields follow in a fixed order: control byte, 4-byte counter, optional 2-byte key
            // info, optional 2-byte length, then the MAC. Reordering these reads shifts every
            // later field.
            MessageCounter = new byte[4];
            stream.Read(MessageCounter, 0, 4);

            if ((MessageControlField & (byte)AflMessageControlField.Kif) != 0)
            {
                // Key information is read only to move past it, and its value is not kept. Only
                // the KIF and message length bits change what is read.
                stream.Read(new byte[2], 0, 2);
            }

            if ((MessageControlField & (byte)AflMessageControlField.MessageLength) != 0)
            {
                MessageLengthInMessagePresent = true;
                MessageLengthField = new byte[2];
                stream.Read(MessageLengthField, 0, 2);
            }

            // The length byte counts 2-byte units, so 0x04 gives an 8-byte MAC. At end of stream
            // ReadByte returns -1, which the cast turns into 0xFF, giving 510.
            var macTag = (byte)stream.ReadByte() * 2;
            MAC = new byte[macTag];
            stream.Read(MAC, 0, macTag);
        }
    }
}
