/*
 * Maps a six-field SML_Open.Res message. Read checks the element count and then fills the
 * codepage, the ids, the reference time and the version in wire order. Write emits the same six
 * fields in the same order.
 */
using SOLSALIA.Metering.Sml.ComplexTypes;
using SOLSALIA.Metering.Sml.Exceptions;
using SOLSALIA.Metering.Sml.Streams;

namespace SOLSALIA.Metering.Sml.Messages
{
    public class OpenResponse : ISmlType
    {
        public string Codepage { get; set; }
        public byte[] ClientId { get; set; }
        public byte[] ReqFileId { get; set; }
        public byte[] ServerId { get; set; }
        public Time RefTime { get; set; }
        /// <summary>
        /// A nullable byte, so an absent version survives a round trip: it is read through
        /// ReadOptionalUInt8 and written with WriteUInt8.
        /// </summary>
        public byte? Version { get; set; }

        public void Read(SmlTypeReader reader)
        {
            // A length other than six throws UnexpectedSmlType.
            if (reader.ReadSequenceLength() != 6)
            {
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_Open.Res");
            }

            Codepage = reader.ReadString();
            // ClientId and ReqFileId are read with the flag true and ServerId with false, while
            // Write passes all three the same way.
            ClientId = reader.ReadOctetstring(true);
            ReqFileId = reader.ReadOctetstring(true);
            ServerId = reader.ReadOctetstring(false);
            RefTime = reader.ReadTime();
            Version = reader.ReadOptionalUInt8();
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(6);
            writer.WriteString(Codepage);
            writer.WriteOctetstring(ClientId);
            writer.WriteOctetstring(ReqFileId);
            writer.WriteOctetstring(ServerId);
            writer.WriteTime(RefTime);
            writer.WriteUInt8(Version);
        }
    }
}
