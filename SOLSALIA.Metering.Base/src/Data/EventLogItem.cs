using System;

namespace SOLSALIA.Metering.Base.Data
{
  /// <summary>
  /// One event log entry. EventIndex and Signature are only meaningful for signed events; Timestamp
  /// may be null.
  /// </summary>
  public class EventLogItem
  {
    public string DeviceId { get; set; }

    public EventType EventType { get; set; }
    /// <summary>
    /// Flags value: several bits can be set together, and None (0) means no detail.
    /// </summary>
    public EventTypeDetail Detail { get; set; }


    /// <summary>
    /// Timestamp (may be null when the device uses device time)
    /// </summary>
    public DateTime? Timestamp { get; set; }

    /// <summary>
    /// Timestamp after the event (used only in time-change events to indicate the new time)
    /// </summary>
    public DateTime? TimestampAfter { get; set; }

    /// <summary>
    /// Device time second index
    /// </summary>
    public uint SecondIndex { get; set; }

    /// <summary>
    /// Device Status (0 if not applicable) 
    /// </summary>
    public ulong DeviceStatus { get; set; }

    /// <summary>
    /// Signed events only: event log index (0-based)
    /// </summary>
    public ushort EventIndex { get; set; }
    /// <summary>
    /// Signed events only: event signature
    /// </summary>
    public byte[] Signature { get; set; }

    /// <summary>
    /// Optional event message/description (server-side language)
    /// </summary>
    public string Message { get; set; }
  }
}
