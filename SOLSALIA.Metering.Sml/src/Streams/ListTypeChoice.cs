/*
 * Internal byte tags 0x01 to 0x03 for the three list value kinds.
 */
namespace SOLSALIA.Metering.Sml.Streams {
	internal enum ListTypeChoice : byte {
		Time = 0x01,
		TimestampedValue = 0x02,
		UndefinedCosemValue = 0x03
	}
}
