/*
 * Reads and writes the SML close request as a one-element sequence holding only the global
 * signature. Read rejects any other sequence length, and a void signature reads as null.
 */
using SOLSALIA.Metering.Sml.Exceptions;
using SOLSALIA.Metering.Sml.Streams;
using SOLSALIA.Metering.Sml.Util;

namespace SOLSALIA.Metering.Sml.Messages
{
    public class CloseRequest : ISmlType
    {
        public byte[] GlobalSignature { get; set; }

        #region ISmlType

        public void Read(SmlTypeReader reader)
        {
            int listLen = reader.ReadSequenceLength();
            if (listLen != 1)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_Close.Req");
            GlobalSignature = reader.ReadOctetstring();
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(1);
            writer.WriteOctetstring(GlobalSignature);
        }
        #endregion
    }
}
