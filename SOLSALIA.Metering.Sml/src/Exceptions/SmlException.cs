using System;

namespace SOLSALIA.Metering.Sml.Exceptions
{
	/// <summary>
	/// Represents an SML exception
	/// </summary>
	public class SmlException: Exception
	{
		/// <summary>
		/// Common base of the SML exceptions, so one handler catches them all.
		/// </summary>
		public SmlException()
		{ }

		public SmlException(String message)
			: base(message)
		{ }
	}
}
