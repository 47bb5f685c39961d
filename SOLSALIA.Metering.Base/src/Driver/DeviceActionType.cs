/*
 * Lists the device operations, mirroring the read and write methods of IDeviceDriver; JSON carries
 * them as names, not numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SOLSALIA.Metering.Base.Driver
{
  [JsonConverter(typeof(StringEnumConverter))]
  public enum DeviceActionType
  {
    ReadDeviceInfo = 0,
    ReadDateTime = 1,
    ReadParam = 2,
    ReadList = 3,
    ReadTimeSeries = 4,
    ReadTimeSeriesSigned = 5,
    ReadEventLog = 6,
    WriteDateTime = 7,
    WriteParam = 8
  }
}
