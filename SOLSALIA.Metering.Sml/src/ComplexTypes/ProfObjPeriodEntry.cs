/*
 * Reads and writes one period of a profile object as a four-item SML sequence: value time, status,
 * a nested list of value entries and a signature, with Read and Write walking the fields in the
 * same order.
 */
using SOLSALIA.Metering.Sml.Exceptions;
using SOLSALIA.Metering.Sml.Streams;
using System.Collections.Generic;

namespace SOLSALIA.Metering.Sml.ComplexTypes
{
	public class ProfObjPeriodEntry : ISmlType
	{
		public Time ValTime { get; set; }
		public ulong Status { get; set; }
		public List<ValueEntry> ValueList { get; set; }
		public byte[] Signature { get; set; }

		public void Read(SmlTypeReader reader)
		{
			if (reader.ReadSequenceLength() != 4)
				throw new UnexpectedSmlType("Invalid sequence length: expected SML_ProfObjPeriodEntry");

			ValTime = reader.ReadTime();
			Status = reader.ReadUInt64();
			// The element type of the nested list is fixed to ValueEntry here and in WriteList
			// below.
			ValueList = reader.ReadList<ValueEntry>();
			Signature = reader.ReadOctetstring(false);
		}

		public void Write(SmlTypeWriter writer)
		{
			writer.WriteSequenceLength(4);
			writer.WriteTime(ValTime);
			writer.WriteUInt64(Status);
			writer.WriteList(ValueList);
			writer.WriteOctetstring(Signature);
		}
	}
}
