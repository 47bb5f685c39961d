namespace SOLSALIA.Metering.Sml {
	public enum FieldType : byte {
		OctetString = 0x00,
		/// <summary>
		/// Each trailing comment shows the ASCII character of that byte value.
		/// </summary>
		Boolean = 0x42, // B
		SignedInteger = 0x50, // P
		SignedInteger8 = 0x52, // R
		SignedInteger16 = 0x53, // S
		SignedInteger32 = 0x55, // U
		SignedInteger64 = 0x59, // Y
		UnsignedInteger = 0x60, // `
		UnsignedInteger8 = 0x62, // b
		UnsignedInteger16 = 0x63, // c
		UnsignedInteger32 = 0x65, // e
		UnsignedInteger64 = 0x69, // i
		ListOf = 0x70 // p
	}
}
