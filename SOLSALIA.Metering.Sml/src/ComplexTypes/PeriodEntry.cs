using SOLSALIA.Common.Units;
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.Exceptions;
using SOLSALIA.Metering.Sml.Streams;
using System;
using System.Linq;
using System.Text;

namespace SOLSALIA.Metering.Sml.ComplexTypes
{
	/// <summary>
	/// Unlike ListEntry, unit and scaler here are not optional and are always read and written.
	/// </summary>
	public class PeriodEntry : ISmlType
	{
		public ObisId Name { get; set; }
		public Unit Unit { get; set; }
		public sbyte Scaler { get; set; }
		public object Value { get; set; }
		public byte[] Signature { get; set; }

		/// <summary>
		/// Exactly five fields, in the same order as Write.
		/// </summary>
		public void Read(SmlTypeReader reader)
		{
			if (reader.ReadSequenceLength() != 5)
				throw new UnexpectedSmlType("Invalid sequence length: expected SML_PeriodEntry");

			Name = reader.ReadObisId();
			Unit = (Unit) reader.ReadUInt8();
			Scaler = reader.ReadInt8();
			Value = reader.ReadValue();
			Signature = reader.ReadOctetstring(false);
		}

		public void Write(SmlTypeWriter writer)
		{
			writer.WriteSequenceLength(5);
			writer.WriteObisId(Name);
			writer.WriteUInt8((byte) Unit);
			writer.WriteInt8(Scaler);
			writer.WriteValue(Value);
			writer.WriteOctetstring(Signature);
		}

		/// <summary>
		/// Always prints both unit and scaler, since neither can be missing here.
		/// </summary>
		public override string ToString()
		{
			//If it's a number
			if (Value is UInt64 || Value is Int64)
			{
				//Present the unscaled value with its unit and scaler
				return string.Format("{0}: {1} {2}, Scaler: {3}", Name, Value, Unit, Scaler);
			}
			//If it's a text value, display the value as text
			else if (Value is byte[])
			{
				var bytes = Value as byte[];
				// An empty array passes this test and prints as empty text.
				if (bytes.All(b => b >= 32 && b <= 126))	//For now all printable ASCII chars are replaced with their char value
					return string.Format("{0}: {1}", Name, Encoding.ASCII.GetString(bytes));
				else
					return string.Format("{0}: {1}", Name, BitConverter.ToString(bytes));	//Otherwise show it as hex and dash separated (default BitConverter behaviour)
			}
			else
			{
				return Name.ToString();
			}
		}
	}
}
