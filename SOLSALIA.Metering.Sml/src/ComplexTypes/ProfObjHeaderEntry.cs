/*
 * Reads and writes a profile header entry as a three-item SML sequence of OBIS name, unit byte and
 * signed scaler, in the same order on both paths.
 */
using SOLSALIA.Common.Units;
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.Exceptions;
using SOLSALIA.Metering.Sml.Streams;

namespace SOLSALIA.Metering.Sml.ComplexTypes
{
	public class ProfObjHeaderEntry : ISmlType
	{
		public ObisId Name { get; set; }
		public Unit Unit { get; set; }
		public sbyte Scaler { get; set; }

		public void Read(SmlTypeReader reader)
		{
			if (reader.ReadSequenceLength() != 3)
				throw new UnexpectedSmlType("Invalid sequence length: expected SML_ProfObjHeaderEntry");

			Name = reader.ReadObisId();
			// The byte is cast straight to Unit, so any value from 0 to 255 is accepted, even one
			// the enum does not name.
			Unit = (Unit) reader.ReadUInt8();
			Scaler = reader.ReadInt8();
		}

		public void Write(SmlTypeWriter writer)
		{
			writer.WriteSequenceLength(3);
			writer.WriteObisId(Name);
			writer.WriteUInt8((byte) Unit);
			writer.WriteInt8(Scaler);
		}

		public override string ToString()
		{
			return string.Format("{0}, {1}, {2}", Name, Unit, Scaler);
		}
	}
}
