/*
 * Encodes a fixed 23-element SML sequence: server ID, time and status, then six unit, scaler and
 * value triples in two groups of three, each group followed by a signature octet string. That is 3
 * + 9 + 1 + 9 + 1 = 23 elements. Read and Write go through the fields in the same order, so moving
 * a field in one but not the other breaks the round trip.
 */
namespace SOLSALIA.Metering.Sml.ComplexTypes {
	using SOLSALIA.Common.Units;
	using SOLSALIA.Metering.Sml.Exceptions;
	using SOLSALIA.Metering.Sml.Streams;
	using System;

	public class TupelEntry : ISmlType {
		/// <summary>
		/// Server ID of the meter
		/// </summary>
		public Byte[] ServerId { get; set; }

		/// <summary>
		/// entry's time
		/// </summary>
		public Time SecondIndex { get; set; }

		/// <summary>
		/// status
		/// </summary>
		public UInt64 Status { get; set; }

		/// <summary>
		/// Units are read as a raw byte and cast to Unit, and scalers are signed bytes.
		/// </summary>
		public Unit UnitPA { get; set; }
		public SByte ScalerPA { get; set; }
		public Int64 ValuePA { get; set; }
		public Unit UnitR1 { get; set; }
		public SByte ScalerR1 { get; set; }
		public Int64 ValueR1 { get; set; }
		public Unit UnitR4 { get; set; }
		public SByte ScalerR4 { get; set; }
		public Int64 ValueR4 { get; set; }

		/// <summary>
		/// Signature or other security element
		/// </summary>
		public Byte[] Signature1 { get; set; }

		public Unit UnitMA { get; set; }
		public SByte ScalerMA { get; set; }
		public Int64 ValueMA { get; set; }

		public Unit UnitR2 { get; set; }
		public SByte ScalerR2 { get; set; }
		public Int64 ValueR2 { get; set; }

		public Unit UnitR3 { get; set; }
		public SByte ScalerR3 { get; set; }
		public Int64 ValueR3 { get; set; }

		/// <summary>
		/// Signature over the preceeding element group
		/// </summary>
		public Byte[] Signature2 { get; set; }

		/// <summary>
		/// The default time is a SecondIndex-typed Time with timestamp 0, so WriteTime gets an
		/// object; ServerId and both signatures stay null.
		/// </summary>
		public TupelEntry() {
			// initialize subfields
			SecondIndex = new Time();
		}
		public void Read(SmlTypeReader reader) {
			// Any length other than 23 throws; unlike Tree, an empty sequence is not accepted
			// here.
			if(reader.ReadSequenceLength() != 23) {
				throw new UnexpectedSmlType("Invalid sequence length: expected SML_TupelEntry");
			}
			this.ServerId = reader.ReadOctetstring();
			this.SecondIndex = reader.ReadTime();
			this.Status = reader.ReadUInt64();
			// An enum cast does not check the value, so any byte read becomes a Unit value.
			this.UnitPA = (Unit)reader.ReadUInt8();
			this.ScalerPA = reader.ReadInt8();
			this.ValuePA = reader.ReadInt64();
			this.UnitR1 = (Unit)reader.ReadUInt8();
			this.ScalerR1 = reader.ReadInt8();
			this.ValueR1 = reader.ReadInt64();
			this.UnitR4 = (Unit)reader.ReadUInt8();
			this.ScalerR4 = reader.ReadInt8();
			this.ValueR4 = reader.ReadInt64();
			this.Signature1 = reader.ReadOctetstring();
			this.UnitMA = (Unit)reader.ReadUInt8();
			this.ScalerMA = reader.ReadInt8();
			this.ValueMA = reader.ReadInt64();
			this.UnitR2 = (Unit)reader.ReadUInt8();
			this.ScalerR2 = reader.ReadInt8();
			this.ValueR2 = reader.ReadInt64();
			this.UnitR3 = (Unit)reader.ReadUInt8();
			this.ScalerR3 = reader.ReadInt8();
			this.ValueR3 = reader.ReadInt64();
			this.Signature2 = reader.ReadOctetstring();
		}

		public void Write(SmlTypeWriter writer) {
			writer.WriteSequenceLength(23);
			writer.WriteOctetstring(this.ServerId);
			writer.WriteTime(this.SecondIndex);
			writer.WriteUInt64(this.Status);
			// The unit goes back to a single byte, matching the ReadUInt8 on the read side.
			writer.WriteUInt8((Byte)this.UnitPA);
			writer.WriteInt8(this.ScalerPA);
			writer.WriteInt64(this.ValuePA);
			writer.WriteUInt8((Byte)this.UnitR1);
			writer.WriteInt8(this.ScalerR1);
			writer.WriteInt64(this.ValueR1);
			writer.WriteUInt8((Byte)this.UnitR4);
			writer.WriteInt8(this.ScalerR4);
			writer.WriteInt64(this.ValueR4);
			writer.WriteOctetstring(this.Signature1);
			writer.WriteUInt8((Byte)this.UnitMA);
			writer.WriteInt8(this.ScalerMA);
			writer.WriteInt64(this.ValueMA);
			writer.WriteUInt8((Byte)this.UnitR2);
			writer.WriteInt8(this.ScalerR2);
			writer.WriteInt64(this.ValueR2);
			writer.WriteUInt8((Byte)this.UnitR3);
			writer.WriteInt8(this.ScalerR3);
			writer.WriteInt64(this.ValueR3);
			writer.WriteOctetstring(this.Signature2);
		}
	}
}
