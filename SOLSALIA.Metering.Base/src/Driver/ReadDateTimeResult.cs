/*
 * Pairs a device clock reading with a system DateTime.
 */
using System;
using Newtonsoft.Json;

namespace SOLSALIA.Metering.Base.Driver
{
  public class ReadDateTimeResult
  {
    public DeviceTime DeviceTime { get; set; }
    public DateTime SystemTime { get; set; }
  }
}
