namespace SOLSALIA.Metering.Sml.Exceptions
{
	/// <summary>
	/// Represents an error that caused encountering an unsupported type length during SML reading.
	/// </summary>
	public class UnsupportedTypeLength : SmlException
    {
		/// <summary>
		/// Derives from SmlException, so a handler for SmlException also catches this case.
		/// </summary>
		public UnsupportedTypeLength()
			: base("Unsupported type length")
		{
		}

		public UnsupportedTypeLength(string message)
			: base(message)
		{
		}
	}
}
