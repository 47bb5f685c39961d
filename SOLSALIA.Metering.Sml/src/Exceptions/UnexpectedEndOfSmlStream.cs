namespace SOLSALIA.Metering.Sml.Exceptions
{
	/// <summary>
	/// Represents an error that caused an unexpected end of stream during SML message reading.
	/// </summary>
	public class UnexpectedEndOfSmlStream : SmlException
	{
		/// <summary>
		/// Uses the default message when the caller gives no detail about where reading stopped.
		/// </summary>
		public UnexpectedEndOfSmlStream()
			: base("Unexpected end of SML stream")
		{
		}

		public UnexpectedEndOfSmlStream(string message)
			: base(message)
		{
		}
	}
}
