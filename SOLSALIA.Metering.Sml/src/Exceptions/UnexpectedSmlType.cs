namespace SOLSALIA.Metering.Sml.Exceptions
{
	/// <summary>
	/// Represents a error that caused encountering an unexpected SML type
	/// </summary>
    public class UnexpectedSmlType : SmlException
    {
		/// <summary>
		/// Message.Read throws this when a sequence length does not match the expected structure.
		/// </summary>
		public UnexpectedSmlType()
			: base("Unexpected SML type")
		{
		}

		public UnexpectedSmlType(string message)
			: base(message)
		{
		}
	}
}
