/*
 * Parses an OMS authentication and fragmentation layer header, identified by CI 0x90, from a
 * MemoryStream into this object's properties. Read consumes a fixed prefix and then a
 * configuration byte whose bits decide which optional fields follow, in the order message control,
 * reserved, message counter, MAC and message length. The MAC length comes from the authentication
 * type in the message control byte, so that byte must be parsed first. Properties of absent fields
 * are not reset, so a reused instance keeps its earlier values.
 */
using System;
using System.IO;
using SOLSALIA.Metering.MBus.Utils;

namespace SOLSALIA.Metering.MBus.OMS
{
    public class AflHeader : IFrameHeader
    {
        public byte ControlInformationField { get; set; }
        public byte FragmentId { get; set; }
        public bool MoreFragments { get; set; }
        public AuthenticationType AuthenticationType { get; set; }
        public byte[] MessageCounter { get; set; }
        public byte[] MAC { get; set; }
        public bool MessageLengthInMessagePresent { get; set; }
        public bool MessageCounterInMessagePresent { get; set; }
        public bool KeyInformationFieldInMessagePresent { get; set; }

        /// <summary>
        /// Little-endian value of MessageLengthField, set only when the configuration byte has bit
        /// 0x10.
        /// </summary>
        public int MessageLength { get; set; }
        public byte[] MessageLengthField { get; set; }

        public int HeaderLength { get; set; }

        public byte MessageControlField { get; set; }

        /// <summary>
        /// Prüft ob eine Zeichenkette dem definierten AFL Header enspricht
        /// </summary>
        /// <param name="ci">CI des aktuellen Abschnittes</param>
        /// <returns>True wenn der Header ein AFL Header ist, ansonsten False</returns>
        public static bool IsAflHeader(byte ci)
        {
            return ci == 0x90;
        }

        /// <summary>
        /// Lesen des AFL Headers
        /// </summary>
        /// <param name="ci">AFL Header (CI-Feld des ersten Blockes)</param>
        /// <param name="stream">Stream aus dem der Header gelesen werden soll</param>
        public void Read(byte ci, MemoryStream stream)
        {
            if (!IsAflHeader(ci))
            {
                throw new ArgumentException($"CI = {ci:X2} not supported for AFL");
            }

            // The first byte is read and discarded, and the fragment identifier follows it.
            stream.ReadByte();
            FragmentId = (byte)stream.ReadByte();
            var cfg = stream.ReadByte();

            // Example: cfg 0x2C sets bits 0x20, 0x08 and 0x04, so the message control byte, a
            // 4-byte counter and a MAC are read, and MoreFragments is false.
            MoreFragments = (cfg & 0x40) != 0;
            bool messageControlFieldPresent = (cfg & 0x20) != 0;
            bool messageLengthFieldPresent = (cfg & 0x10) != 0;
            bool messageCounterFieldPresent = (cfg & 0x8) != 0;
            bool macFieldPresent = (cfg & 0x4) != 0;
            bool reservedFieldPresent = (cfg & 0x2) != 0;

            if (messageControlFieldPresent)
            {
                MessageControlField = (byte)stream.ReadByte();

                MessageLengthInMessagePresent = (MessageControlField & 0x40) != 0;
                MessageCounterInMessagePresent = (MessageControlField & 0x20) != 0;
                KeyInformationFieldInMessagePresent = (MessageControlField & 0x10) != 0;
                // The low nibble selects how many MAC bytes are read further down.
                AuthenticationType = (AuthenticationType)(MessageControlField & 0x0F);
            }

            if (reservedFieldPresent)
            {
                stream.ReadBytes(2);// reserved field
            }

            if (messageCounterFieldPresent)
            {
                MessageCounter = stream.ReadBytes(4);
            }

            if (macFieldPresent)
            {
                // Types other than the four CMAC variants consume no MAC bytes.
                switch (AuthenticationType)
                {
                    case AuthenticationType.CmacAes128Mac4:
                        MAC = stream.ReadBytes(4);
                        break;

                    case AuthenticationType.CmacAes128Mac8:
                        MAC = stream.ReadBytes(8);
                        break;

                    case AuthenticationType.CmacAes128Mac12:
                        MAC = stream.ReadBytes(12);
                        break;

                    case AuthenticationType.CmacAes128Mac16:
                        MAC = stream.ReadBytes(16);
                        break;

                    default:
                        break;
                }
            }

            if (messageLengthFieldPresent)
            {
                MessageLengthField = stream.ReadBytes(2);
                // Example: the bytes 0x34, 0x12 give 0x1234, that is 4660.
                MessageLength = (MessageLengthField[1] << 8) | MessageLengthField[0];
            }
        }
    }
}
