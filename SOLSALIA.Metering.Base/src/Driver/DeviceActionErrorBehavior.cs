using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SOLSALIA.Metering.Base.Driver
{
  /// <summary>
  /// Set per action. ContinueWithNextNoError differs from ContinueWithNext by skipping this action
  /// once any earlier action in the list failed.
  /// </summary>
  [JsonConverter(typeof(StringEnumConverter))]
  public enum DeviceActionErrorBehavior
  {
    /// <summary>
    /// Abort action list execution if there was an error executing this action
    /// </summary>
    Abort,

    /// <summary>
    /// If there was an error executing this action, continue with the next step in the action list
    /// </summary>
    ContinueWithNext,

    /// <summary>
    /// Only execute this action if there was no previous error in this action list.
    /// </summary>
    ContinueWithNextNoError,

  }
}
