/*
 * Reads and writes the SML attention response as a four-element sequence: server id, attention
 * number, message and details tree. Read and Write use the same fixed order. ToString names the
 * number through Attention.ToText.
 */
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.ComplexTypes;
using SOLSALIA.Metering.Sml.Exceptions;
using SOLSALIA.Metering.Sml.Streams;
using SOLSALIA.Metering.Sml.Util;

namespace SOLSALIA.Metering.Sml.Messages
{
    public class AttentionResponse : ISmlType
    {
        public byte[] ServerId { get; set; }
        public ObisId AttentionNo { get; set; }
        public byte[] AttentionMsg { get; set; }
        public Tree AtenntionDetails { get; set; }

        public void Read(SmlTypeReader reader)
        {
            int listLen = reader.ReadSequenceLength();
            if (listLen != 4)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_Attention.Res");
            // A void server id becomes an empty array rather than null, while a void message below
            // stays null.
            ServerId = reader.ReadOctetstring(treatVoidAsEmptyArray: true);
            AttentionNo = reader.ReadObisId();
            AttentionMsg = reader.ReadOctetstring();
            // An existing details tree is reused and filled in place; a new one is created only
            // when none is set.
            if (AtenntionDetails == null)
                AtenntionDetails = new Tree();
            AtenntionDetails.Read(reader);
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(4);
            writer.WriteOctetstring(ServerId);
            writer.WriteObisId(AttentionNo);
            writer.WriteOctetstring(AttentionMsg);
            // Writing void for a missing tree keeps the sequence at the four elements announced
            // above.
            if (AtenntionDetails == null)
                writer.WriteVoid();
            else
                AtenntionDetails.Write(writer);
        }

        public override string ToString()
        {
            return $"AttentionResponse: {AttentionNo.ToHexString()} ({Attention.ToText(AttentionNo)})";
        }
    }
}
