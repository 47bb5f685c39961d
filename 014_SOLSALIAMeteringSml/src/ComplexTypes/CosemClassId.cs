namespace SOLSALIA.Metering.Sml.ComplexTypes {
	public enum CosemClassId : ushort {
		Unknown = 0x0000,
		Data = 0x0001,
		Register = 0x0003,
		SignedExtendedRegister = 0x8000,
		SignedExtendedRegisterTupel = 0x8001,
		AdvancedExtendedRegister = 0x8002
	}
}
