/*
 * Contract for SML types that decode themselves from an SmlTypeReader and encode themselves to an
 * SmlTypeWriter.
 */
namespace SOLSALIA.Metering.Sml {
	using SOLSALIA.Metering.Sml.Streams;

	public interface ISmlType {
		void Read(SmlTypeReader reader);
		void Write(SmlTypeWriter writer);
	}
}
