using SOLSALIA.Metering.Obis;

namespace SOLSALIA.Metering.Base.Driver
{
  /// <summary>
  /// Interface for time series action definition
  /// </summary>
  public interface ITimeSeriesInfo
  {
    /// <summary>
    /// Value ObisId
    /// </summary>
    ObisId ValueId { get; }
    /// <summary>
    /// Corresponding DeviceValue ObisId (stored in the profile)
    /// </summary>
    ObisId? DeviceValueId { get; }
    /// <summary>
    /// TimeSeries Interval in seconds
    /// </summary>
    int Interval { get; }
    /// <summary>
    /// Most recent time with a value in this timerange
    /// </summary>
    DeviceTime LastValueTime { get; }
  }
}
