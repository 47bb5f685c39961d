/*
 * Value kinds a device parameter can take; JSON writes them as names, and ParameterTypeException
 * reports expected versus found kinds.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SOLSALIA.Metering.Base.Driver
{
  [JsonConverter(typeof(StringEnumConverter))]
  public enum DeviceParameterType
  {
    String = 0,
    Integer = 1,
    Decimal = 2,
    Boolean = 3,
    DateTime = 4,
    Register = 5,
    Json = 6,
    Binary = 7,
    RelaisState = 8,
    TimeRange = 9,
    Choice = 10,
    DeviceInfo = 11,

  }
}
