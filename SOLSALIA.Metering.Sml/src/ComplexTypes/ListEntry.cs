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
	/// Represents an SML_ListEntry
	/// </summary>
	public class ListEntry : ISmlType
	{
		/// <summary>
		/// The OBIS code of the value
		/// </summary>
		public ObisId Name { get; set; }

		/// <summary>
		/// Meter status that is attributed to this value
		/// </summary>
		public ulong? Status { get; set; }

		/// <summary>
		/// The timestamp of when the value was recorded
		/// </summary>
		public Time Time { get; set; }

		/// <summary>
		/// The unit of the value
		/// </summary>
		public Unit? Unit { get; set; }
		
		/// <summary>
		/// The exponent to use when scaling the value (scaled value = unscaled value * 10 ^ Scaler)
		/// </summary>
		public sbyte? Scaler { get; set; }

		/// <summary>
		/// The value
		/// </summary>
		public object Value { get; set; }

		/// <summary>
		/// The signature of the value
		/// </summary>
		public byte[] Signature { get; set; }

		#region Read
		/// <summary>
		/// The fields are read in a fixed order that Write mirrors. Changing one order without the
		/// other breaks round-trips.
		/// </summary>
		public void Read(SmlTypeReader reader)
		{
			//Expect seven items
			if (reader.ReadSequenceLength() != 7)
				throw new UnexpectedSmlType("Invalid sequence length: expected SML_ListEntry");

			Name = reader.ReadObisId();
			Status = reader.ReadOptionalUInt64();
			Time = reader.ReadTime();

			// Unit is optional on the wire; a missing byte leaves Unit null instead of an enum
			// value.
			var unit = reader.ReadOptionalUInt8();
			if (unit.HasValue)
				Unit = (Unit) unit.Value;
			else
				Unit = null;

			// A raw value of 12345 with scaler -2 stands for 123.45.
			Scaler = reader.ReadOptionalInt8();
			Value = reader.ReadValue();
			Signature = reader.ReadOctetstring(false);
		}
		#endregion

		#region Write
		/// <summary>
		/// Always writes all seven fields; a null Unit is written as an explicit void so the
		/// sequence length stays 7.
		/// </summary>
		public void Write(SmlTypeWriter writer)
		{
			writer.WriteSequenceLength(7);
			writer.WriteObisId(Name);
			writer.WriteUInt64(Status);
			writer.WriteTime(Time);

			if (Unit.HasValue)
				writer.WriteUInt8((byte) Unit.Value);
			else
				writer.WriteVoid();

			writer.WriteInt8(Scaler);
			writer.WriteValue(Value);
			writer.WriteOctetstring(Signature);
		}
		#endregion

		/// <summary>
		/// When a scaler is present it is shown instead of the unit, so the unit is not printed.
		/// Value types other than the ones tested here print only the name.
		/// </summary>
		public override string ToString()
		{
			//If it's a number
			if (Value is UInt64 || Value is Int64)
			{
				//If it has a scaler show it next to the unscaled value, otherwise show the unit
				if (Scaler.HasValue)
					return string.Format("{0}: {1}, Scaler: {2}", Name, Value, Scaler);
				else
					return string.Format("{0}: {1} {2}", Name, Value, Unit);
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
