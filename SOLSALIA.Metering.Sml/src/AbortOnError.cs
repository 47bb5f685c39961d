/*
 * Byte-valued enumeration of four codes, from Continue (0x00) to Stop (0xFF).
 */
namespace SOLSALIA.Metering.Sml {
	public enum AbortOnError : byte {
		Continue = 0x00,
		ContinueNextGroup = 0x01,
		StopAtNextGroup = 0x02,
		Stop = 0xFF
	}
}
