/*
 * Each TimeSeriesValue is one timestamped point with status flags, device status, device clock
 * time and a decimal value. A TimeSeriesChannel collects points sharing one OBIS id, unit and
 * scaler. A TimeSeries groups channels for one device between Start and End with a measurement
 * period. The generic constraint lets the same channel and series types hold either plain points
 * or TimeSeriesValueSig points, which add a signature, event index and second index.
 */
using SOLSALIA.Metering.Base.Driver;
using SOLSALIA.Metering.Obis;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SOLSALIA.Metering.Base.Data
{
  /// <summary>
  /// Model for a single time series value
  /// </summary>
  [DataContract]
  public class TimeSeriesValue
  {
    /// <summary>
    /// These short names are the serialized keys, so renaming them changes the serialized form.
    /// </summary>
    [DataMember(Name = "s")]
    public TimeSeriesValueStatus Status { get; set; }
    [DataMember(Name = "ds")]
    public UInt64 DeviceStatus { get; set; }
    [DataMember(Name = "ts")]
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Datetime of the Device at a time
    /// </summary>
    [DataMember(Name = "dt")]
    public DateTime DeviceTime { get; set; }
    [DataMember(Name = "v")]
    public decimal Value { get; set; }

    public override string ToString()
    {
      return String.Format("{0} ({1}): {2}, {3}", Timestamp.ToString("yyyy-MM-dd HH:mm:ss"), DeviceTime.ToString("yyyy-MM-dd HH:mm:ss"), Value, DeviceStatus);
    }
  }

  public class TimeSeriesChannel<TValue> where TValue : TimeSeriesValue
  {
    public TimeSeriesChannel()
    {
      // Values starts as an empty list, not null.
      Values = new List<TValue>();
    }

    public ObisId Obis { get; set; }
    public Common.Units.Unit Unit { get; set; }
    public int Scaler { get; set; }
    public List<TValue> Values { get; set; }

    public override string ToString()
    {
      return String.Format("{0}, {1} ({2} values)", Obis, Unit, Values.Count);
    }
  }

  public class TimeSeries<TValue> where TValue : TimeSeriesValue
  {
    public string DeviceId { get; set; }
    public string MeteringCode { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public int MeasurementPeriod { get; set; }
    /// <summary>
    /// Channels is not initialized and stays null until assigned.
    /// </summary>
    public List<TimeSeriesChannel<TValue>> Channels { get; set; }
  }

  /// <summary>
  /// Marked DataContract like its base so its extra members are serialized under their short names.
  /// </summary>
  [DataContract]
  public class TimeSeriesValueSig : TimeSeriesValue
  {
    /// <summary>
    /// ECDSA signature of this value
    /// </summary>
    [DataMember(Name = "sig")]
    public byte[] Signature { get; set; }

    /// <summary>
    /// Eventlog position
    /// </summary>
    [DataMember(Name = "ei")]
    public int EventIndex { get; set; }

    /// <summary>
    /// Device Time second index
    /// </summary>
    [DataMember(Name = "si")]
    public uint SecondIndex { get; set; }

    public override string ToString()
    {
      return String.Format("{0} ({1}): {2}, {3}, EI={4}", Timestamp.ToString("yyyy-MM-dd HH:mm:ss"), DeviceTime.ToString("yyyy-MM-dd HH:mm:ss"), Value, DeviceStatus, EventIndex);
    }
  }
}
