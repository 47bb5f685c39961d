using System;

namespace SOLSALIA.Metering.Base.Data
{
  /// <summary>
  /// Bits combine: a value can carry its kind, voltage events and error bits at once.
  /// </summary>
  [Flags]
  public enum TimeSeriesValueStatus : UInt32
  {
    /// <summary>
    /// Zero means no bit set; NoError shares it, and HasFlag of a zero value is always true.
    /// </summary>
    NoValue                = 0x00000000,
    Value                  = 0x00000001,
    TrueValue              = 0x00000002,    // Wahrer relevanter Wert zum Zeitpunkt der Messung
    ReplacementValue       = 0x00000004,    // Ersatzwert (DIN 4303-1)
    ProposalValue          = 0x00000008,    // Vorschlagswert (Fliesst nach DIN4303 Kriterien nicht in die Statistik ein)
    NoUsableValue          = 0x00000010,    // Nicht auswertbarer Messwert (z.B. Stoerung vor Time Sync)
    ForecastValue          = 0x00000020,    // Hochrechnungswert
    EnergySum              = 0x00000040,    // Energiemesswert (verwendet zum Datenaustausch zwischen Meter und Waermemengenzaehler)

    VoltageDownL1          = 0x00000100,
    VoltageDownL2          = 0x00000200,
    VoltageDownL3          = 0x00000400,
    /// <summary>
    /// HasFlag(VoltageDown) needs all three phases; test with a bitwise and for any phase.
    /// </summary>
    VoltageDown            = (VoltageDownL1 | VoltageDownL2 | VoltageDownL3),

    VoltageRecoverL1       = 0x00000800,
    VoltageRecoverL2       = 0x00001000,
    VoltageRecoverL3       = 0x00002000,
    VoltageRecover         = (VoltageRecoverL1 | VoltageRecoverL2 | VoltageRecoverL3),

    Calibration            = 0x00004000,
    ValueDisturbed         = 0x00008000,
    Malfunction            = 0x00010000,
    ClockSync              = 0x00020000,    // Time synchronous
    MeasurementPeriodShort = 0x00040000,    // Measurement period too short. Error if value is erroneous.
    MeasurementPeriodLong  = 0x00080000,    // Measurement period too long. Error if value is erroneous.
    ClockAsync             = 0x00100000,    // Time Change (RTC) / Time Asynchrone

    LinearReplacementValue = 0x01000000,    // Linear replaced value (DIN standard EN 13757-3:2013)

    SignatureError         = 0x10000000,    // Device has recognized a signature error with this value

    NoError                = 0x00000000,
    /// <summary>
    /// These bits fill gaps in the layout above, for example Valid at 0x80 and NotValidTo at
    /// 0x02000000.
    /// </summary>
    Valid                  = 0x00000080,
    NotValid               = 0x00200000,
    BackupReplacementValue = 0x00400000,
    NotValidFrom           = 0x00800000,
    NotValidTo             = 0x02000000,
    NotAvailable           = 0x04000000,
    PendingVerification    = 0x08000000,
  }
}
