/*
 * Maps a five-field SML_GetList.Req message onto properties: Read checks the sequence header and
 * then fills the fields in wire order, and Write emits the same header and the same order, so any
 * change must be made in both methods.
 */
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.Exceptions;
using SOLSALIA.Metering.Sml.Streams;

namespace SOLSALIA.Metering.Sml.Messages
{
    public class GetListRequest : ISmlType
    {
        public byte[] ClientId { get; set; }
        public byte[] ServerId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public ObisId ListName { get; set; }

        public void Read(SmlTypeReader reader)
        {
            // Any other count throws before a field is read, so earlier property values stay
            // untouched.
            if (reader.ReadSequenceLength() != 5)
            {
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_GetList.Req");
            }

            // ClientId is read with the flag true, while ServerId, the next field, passes false;
            // Write makes no such distinction.
            ClientId = reader.ReadOctetstring(true);
            ServerId = reader.ReadOctetstring(false);
            Username = reader.ReadString();
            Password = reader.ReadString();
            ListName = reader.ReadObisId();
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(5);
            writer.WriteOctetstring(ClientId);
            writer.WriteOctetstring(ServerId);
            writer.WriteString(Username);
            writer.WriteString(Password);
            writer.WriteObisId(ListName);
        }
    }
}
