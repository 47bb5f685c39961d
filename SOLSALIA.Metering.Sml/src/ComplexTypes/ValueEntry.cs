namespace SOLSALIA.Metering.Sml.ComplexTypes {
	using SOLSALIA.Metering.Sml.Exceptions;
	using SOLSALIA.Metering.Sml.Streams;
	using System;

	/// <summary>
	/// <see cref="ISmlType"/> used to hold a simple-typed value and a method implemented for the value.
	/// </summary>
	public class ValueEntry : ISmlType {
		/// <summary>
		/// the entry's value
		/// </summary>
		public Object Value { get; set; }
		/// <summary>
		/// AuthenticationMethod: e.g. Signature
		/// </summary>
		public Byte[] Signature { get; set; }

		/// <summary>
		/// Expects exactly two elements, Value then Signature; any other count throws before either
		/// is read.
		/// </summary>
		public void Read(SmlTypeReader reader) {
			if(reader.ReadSequenceLength() != 2) {
				throw new UnexpectedSmlType("Invalid sequence length: expected SML_ValueEntry");
			}
			this.Value = reader.ReadValue();
			this.Signature = reader.ReadOctetstring();
		}

		/// <summary>
		/// Must keep the same order as Read.
		/// </summary>
		public void Write(SmlTypeWriter writer) {
			writer.WriteSequenceLength(2);
			writer.WriteValue(this.Value);
			writer.WriteOctetstring(this.Signature);
		}
	}
}
