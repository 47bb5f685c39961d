using System;

namespace SOLSALIA.Metering.Base.Data
{
  /// <summary>
  /// Backed by UInt64. The comments write each hex value as two 16-bit halves, e.g. 0x0002.0001 is
  /// 0x00020001.
  /// </summary>
  public enum EventType : UInt64
  {
    //0x0001.0001	Voltage down, optional detail bits: L1=1, L2=2, L3=4
    VoltageDown = 0x00010001,
    //0x0002.0001	Voltage recovery, optional detail bits: L1=1, L2=2, L3=4
    VoltageRecover = 0x00020001,
    //0x0001.000F	Time change asynchron (detail bit: 1 = Time Znc(Rtc), 2 = Time Sync(WMod), 4 = Time Sync(Other Meter), 8 = Time Sync(Cal))
    TimeAsync = 0x0001000F,
    //0x0001.000E	System time change (detail bit: 1 = Time LS(Meter), 2 = Time LS(User), 4 = Time MW(User), 8 = Time FW(User))
    TimeChanged = 0x0001000E,
    //0x0001.0010	Fatal system error (Hardware or Software)
    FatalError = 0x00010010,
    //0x0001.0011	Manipulation recognized
    ManipulationRecognized = 0x00010011,
    // 0x1000.0001 Nicht direkt im E900 Protokoll, aber zur Kodierung des EventType == Erase der Logbuecher
    EventLogErased = 0x10000001,
    // 0x1000.0002 Nicht direkt im E900 Protokoll, aber zur Kodierung des EventType == Erase der Messprofile
    LoadProfileErased = 0x10000002
  }

  /// <summary>
  /// Bits combine, e.g. VoltageDownL1 | VoltageDownL3 = 0x05.
  /// </summary>
  [Flags]
  public enum EventTypeDetail : UInt32
  {
    None             = 0x00000000,
    VoltageDownL1    = 0x00000001,
    VoltageDownL2    = 0x00000002,
    VoltageDownL3    = 0x00000004,
    /// <summary>
    /// Recovery bits start at 0x08, so they never overlap the voltage-down bits.
    /// </summary>
    VoltageRecoverL1 = 0x00000008,
    VoltageRecoverL2 = 0x00000010,
    VoltageRecoverL3 = 0x00000020,
  }
}
