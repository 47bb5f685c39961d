using System;

namespace SOLSALIA.Metering.Base.Driver
{
  /// <summary>
  /// Model for time ranges
  /// </summary>
  public class TimeRange
  {
    /// <summary>
    /// Which of Start, End and Span apply depends on Type; all three are nullable.
    /// </summary>
    public TimeRangeType Type { get; set; }
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    public TimeSpan? Span { get; set; }
  }
}
