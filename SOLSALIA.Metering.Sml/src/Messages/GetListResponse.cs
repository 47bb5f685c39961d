/*
 * Maps a seven-field SML_GetList.Res message onto properties. Read validates the sequence length
 * and then reads the fields strictly in wire order, and Write mirrors that order. Adding or
 * reordering a field therefore means changing both methods and the count 7 together.
 */
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.ComplexTypes;
using SOLSALIA.Metering.Sml.Exceptions;
using SOLSALIA.Metering.Sml.Streams;
using System.Collections.Generic;

namespace SOLSALIA.Metering.Sml.Messages
{
    public class GetListResponse : ISmlType
    {
        public byte[] ClientId { get; set; }
        public byte[] ServerId { get; set; }
        public ObisId ListName { get; set; }
        public Time SensorTime { get; set; }
        public List<ListEntry> Values { get; set; }
        public byte[] Signature { get; set; }
        public Time GatewayTime { get; set; }

        public void Read(SmlTypeReader reader)
        {
            // A mismatch throws before any field past the header is consumed, so no property is
            // overwritten.
            if (reader.ReadSequenceLength() != 7)
            {
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_GetList.Res");
            }

            ClientId = reader.ReadOctetstring(true);
            ServerId = reader.ReadOctetstring(false);
            ListName = reader.ReadObisId();
            SensorTime = reader.ReadTime();
            // Values is filled by the reader's generic list routine, typed to ListEntry.
            Values = reader.ReadList<ListEntry>();
            // Signature sits between the value list and GatewayTime, and both methods must keep it
            // there.
            Signature = reader.ReadOctetstring(false);
            GatewayTime = reader.ReadTime();
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(7);
            writer.WriteOctetstring(ClientId);
            writer.WriteOctetstring(ServerId);
            writer.WriteObisId(ListName);
            writer.WriteTime(SensorTime);
            writer.WriteList(Values);
            writer.WriteOctetstring(Signature);
            writer.WriteTime(GatewayTime);
        }
    }
}
