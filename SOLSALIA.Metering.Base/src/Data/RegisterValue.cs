using SOLSALIA.Common.Units;
using SOLSALIA.Metering.Obis;
using System;

namespace SOLSALIA.Metering.Base.Data
{
  /// <summary>
  /// Model for a generic register value 
  /// </summary>
  public class RegisterValue
  {
    public ObisId Id { get; set; }
    public object Value { get; set; }
    public DateTime? Timestamp { get; set; }
    public Unit Unit { get; set; }
    /// <summary>
    /// RegisterValueSig hides this with a UInt64 DeviceStatus declared with new; through a
    /// RegisterValue reference, and in ToString below, this string is the one used.
    /// </summary>
    public string DeviceStatus { get; set; }

    public override string ToString()
    {
      // The timestamp format begins with a space, so without a timestamp the unit is followed
      // directly by the space before DeviceStatus.
      return String.Format("{0}, {1}, {2}{3} {4}", Id, Value != null ? Value.ToString() : "null", Unit,
                           Timestamp.HasValue ? Timestamp.Value.ToString(" yyyy-MM-dd HH:mm:ss") : String.Empty, DeviceStatus);
    }
  }

  /// <summary>
  /// Model for a signed register value 
  /// </summary>
  public class RegisterValueSig : RegisterValue
  {
    /// <summary>
    /// Device status (e.g. error register)
    /// </summary>
    public new UInt64 DeviceStatus { get; set; }

    /// <summary>
    /// Eventlog position
    /// </summary>
    public int EventIndex { get; set; }

    /// <summary>
    /// ECDSA signature of this value
    /// </summary>
    public byte[] Signature { get; set; }

    /// <summary>
    /// value base-10 exponent
    /// </summary>
    public int Scaler { get; set; }

    /// <summary>
    /// Device Time second index
    /// </summary>
    public uint SecondIndex { get; set; }
  }
}
