/*
 * Lists the quantities a unit symbol can resolve to; UnitConvert.BaseUnitInfos maps symbols to
 * these values, and None, OtherUnit and UnitlessOrCount mark lookups that found no entry.
 */
namespace SOLSALIA.Common.Units
{
  public enum Unit : byte
  {
    None = 0,
    /// <summary>
    /// a 
    /// </summary>
    Year = 1,
    /// <summary>
    /// mo, according to iso31-0, annex b (b.3.3.)
    /// </summary>
    Month = 2,
    /// <summary>
    /// wk according to iso31-0, annex b (b.3.1)
    /// </summary>
    Week = 3,
    /// <summary>
    /// d
    /// </summary>
    Day = 4,
    /// <summary>
    /// h
    /// </summary>
    Hour = 5,
    Minute = 6,
    Second = 7,
    DegreeAngle = 8,
    DegreeCelsius = 9,
    Currency = 10,


    Meter = 11,
    MeterPerSecond = 12,
    CubicMeter = 13,
    /// <summary>
    /// The table gives this member the same symbol, "m³", as CubicMeter, so symbol lookups return
    /// CubicMeter; the same holds for each Corrected/Uncorrected pair below.
    /// </summary>
    CubicMeterCorrected = 14,
    CubicMeterPerHourUncorrected = 15,
    CubicMeterPerHourCorrected = 16,
    CubicMeterPerDayUncorrected = 17,
    CubicMeterPerDayCorrected = 18,
    Litre = 19,
    KiloGram = 20,
    Newton = 21,
    NewtonMeter = 22,
    Pascal = 23,
    Bar = 24,
    Joule = 25,
    JoulePerHour = 26,

    Watt = 27,
    VoltAmpere = 28,
    Var = 29,
    WattHour = 30, 
    VoltAmpereHour = 31,
    VarHour = 32,

    Ampere = 33,
    Coulomb = 34,
    Volt = 35,
    VoltPerMeter = 36,
    Farad = 37,
    Ohm = 38,

    Resistivity = 39,

    Weber = 40,
    Tesla = 41,
    AmperPerMeter = 42,
    Henry = 43,
    Hertz = 44,


    VoltSquaredHours = 48,
    AmpereSquaredHours = 49,

    KilogramPerSecond = 50,
    Siemens = 51,
    Kelvin = 52,

    Percent = 56,

    AmpereHour = 57,

    WatthourPerCubicmeter = 60,
    JoulePerCubicmeter = 61,
    MolePercent = 62,
    GramPerCubicmeter = 63,
    PascalSecond = 64,

    /// <summary>
    /// GetUnitInfo returns this for a non-blank symbol that matches no table entry, keeping the
    /// symbol as given.
    /// </summary>
    OtherUnit = 254,
    /// <summary>
    /// GetUnitInfo returns this for a null, empty or whitespace symbol.
    /// </summary>
    UnitlessOrCount = 255,
  }
}
