/*
 * Internal byte tags 0x01 to 0x05 naming the five ProcParValue alternatives.
 */
namespace SOLSALIA.Metering.Sml.Streams {
	internal enum ProcParValueChoice : byte {
		Value = 0x01,
		PeriodEntry = 0x02,
		TupelEntry = 0x03,
		Time = 0x04,
		ListEntry = 0x05
	}
}
