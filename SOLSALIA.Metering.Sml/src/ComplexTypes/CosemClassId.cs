/*
 * Maps COSEM class names to 16-bit IDs, which Tree stores big-endian in bytes 6 and 7 of a node
 * name, for example Register as 0x00, 0x03.
 */
namespace SOLSALIA.Metering.Sml.ComplexTypes {
	public enum CosemClassId : ushort {
		Unknown = 0x0000,
		Data = 0x0001,
		Register = 0x0003,
		ExtendedRegister = 0x0004,
		Demand = 0x0005,
		ProfileGeneric = 0x0007,
		IecTwistedPairLocal_SetupObject = 0x0018,
		SignedExtendedRegister = 0x8000,
		SignedExtendedRegisterTupel = 0x8001,
		AdvancedExtendedRegister = 0x8002
	}
}
