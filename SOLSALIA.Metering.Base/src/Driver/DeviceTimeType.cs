using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SOLSALIA.Metering.Base.Driver
{
  /// <summary>
  /// The two Unix types count seconds from the same epoch but in different zones: one instant gives
  /// different numbers when local time is not UTC.
  /// </summary>
  [JsonConverter(typeof(StringEnumConverter))]
  public enum DeviceTimeType
  {
    /// <summary>
    /// device time is referenced as a "second index"
    /// </summary>
    SecondIndex = 0,

    /// <summary>
    /// device time is referenced as UTC unix timestamp (seconds since 1st Jan 1970, 0 "UTC")
    /// </summary>
    UnixTimeUtc = 1,

    /// <summary>
    /// device time is referenced as local unix timestamp (seconds since 1st Jan 1970, 0 "local time")
    /// </summary>
    UnixTimeLocal = 2,

    /// <summary>
    /// device time has a full date and time
    /// </summary>
    DateTime = 3
  }
}
