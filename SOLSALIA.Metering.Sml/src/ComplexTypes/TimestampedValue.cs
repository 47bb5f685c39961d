namespace SOLSALIA.Metering.Sml.ComplexTypes
{
	/// <summary>
	/// Represents a generic timestamped value
	/// </summary>
	public class TimestampedValue
	{
		/// <summary>
		/// Gets or sets the timestamp
		/// </summary>
		public Time Time { get; set; }
		/// <summary>
		/// Gets or sets the status
		/// </summary>
		public ulong Status { get; set; }
		/// <summary>
		/// Gets or sets the value
		/// </summary>
		public object Value { get; set; }
	}

}
