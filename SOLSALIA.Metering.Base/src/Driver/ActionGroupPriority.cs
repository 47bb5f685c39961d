using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SOLSALIA.Metering.Base.Driver
{
  /// <summary>
  /// Action Group Priorities
  ///   Because we are scheduling only in a specific interval (e.g. every 15 minutes), we can optionally use
  ///   action group priorities to define in which order action groups are being executed if there are multiple pending.
  /// </summary>
  [JsonConverter(typeof(StringEnumConverter))]
  public enum ActionGroupPriority
  {
    /// <summary>
    /// JSON holds the member names; the gaps of 10 leave room for levels in between.
    /// </summary>
    Low = 0,
    Normal = 10,
    High = 20
  }
}
