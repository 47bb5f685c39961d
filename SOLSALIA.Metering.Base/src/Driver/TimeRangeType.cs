using System.Linq;

namespace SOLSALIA.Metering.Base.Driver
{
  /// <summary>
  /// The available time range types
  /// </summary>
  public enum TimeRangeType
  {
    /// <summary>
    /// From the beginning of the time to end
    /// </summary>
    Total = 0,

    /// <summary>
    /// absolute start and end dates
    /// </summary>
    AbsoluteRange = 1,

    /// <summary>
    /// relative range id at the end (i.e. last 5 days)
    /// </summary>
    RelativeRange = 2,

    /// <summary>
    /// from the last reading (server data) to end
    /// </summary>
    SinceLastReading = 3,
  }
}
