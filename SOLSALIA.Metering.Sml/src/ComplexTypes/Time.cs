namespace SOLSALIA.Metering.Sml.ComplexTypes {
	using System;

	public enum TimeType : byte {
		SecondIndex = 0x01,

		/// <summary>
		/// seconds since 1970-1-1T00:00:00
		/// </summary>
		Timestamp = 0x02,

		/// <summary>
		/// Timestamp with local offset and season time offset
		/// </summary>
		LocalTimestamp = 0x03
	}

	/// <summary>
	/// a specific time
	/// </summary>
	public class Time {
		/// <summary>
		/// How Timestamp is read depends on Type; only the two timestamp types map to a wall-clock
		/// time.
		/// </summary>
		public TimeType Type { get; set; }
		public UInt32 Timestamp { get; set; }

		/// <summary>
		/// give timezone offset in minutes
		/// </summary>
		public Int16 LocalOffset { get; set; }
		/// <summary>
		/// give season timezone offset in minutes
		/// </summary>
		public Int16 SeasonTimeOffset { get; set; }

		public Time() {
			// Default Timetype
			Type = TimeType.SecondIndex;
		}

		/// <summary>
		/// Constructor for setting the timestamp (leaves the rest of the object default)
		/// </summary>
		/// <param name="timestamp">the timestamp</param>
		/// <param name="type">the optional type, default is the first field's value</param>
		public Time(UInt32 timestamp, TimeType type = TimeType.SecondIndex) : this() {
			Type = type;
			this.Timestamp = timestamp;
		}

		/// <summary>
		/// Always produces a plain UTC Timestamp with both offsets left at zero.
		/// </summary>
		public Time(DateTime time) : this() {
			Type = TimeType.Timestamp;
			// Converts to UTC first, then counts seconds from 1970; fractional seconds are cut off
			// by the cast.
			Timestamp = (UInt32)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		/// <summary>
		/// Only valid for LocalTimestamp; any other Type throws.
		/// </summary>
		public DateTime LocalTime {
			get {
				switch(Type) {
					case TimeType.LocalTimestamp:
					DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
					origin = origin.AddSeconds(Timestamp);
					// Both offsets are in minutes: Timestamp 0 with offsets 60 and 60 gives
					// 1970-01-01 02:00 of Local kind.
					origin = origin.AddSeconds(LocalOffset * 60);
					origin = origin.AddSeconds(SeasonTimeOffset * 60);
					return origin;
					default:
					throw new InvalidCastException($"{Type}can't be cast to LocalTimestamp");
				}
			}
		}

		public DateTime UtcTime {
			get {
				switch(Type) {
					case TimeType.Timestamp:
					case TimeType.LocalTimestamp:
					// For LocalTimestamp the offsets are ignored here, so this is the raw count
					// from the UTC epoch.
					return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(Timestamp);
				}
				// A second index has no calendar meaning, so DateTime(0) is returned instead of
				// throwing.
				return new DateTime(0);
			}
		}

		/// <summary>
		/// LocalTime is only called for LocalTimestamp, so ToString never throws because of the
		/// Type.
		/// </summary>
		public override String ToString() {
			switch(Type) {
				case TimeType.Timestamp:
				return $"Timestamp: {Timestamp}, {UtcTime.ToString("G")}";
				case TimeType.LocalTimestamp:
				return $"Local Timestamp: {Timestamp}, local offset: {LocalOffset}, season offset: {SeasonTimeOffset}, {LocalTime.ToString("G")}";
			}
			return $"Second Index: {Timestamp}";
		}
	}
}
