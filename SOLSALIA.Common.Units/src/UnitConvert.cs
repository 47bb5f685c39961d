/*
 * Turns unit symbol strings such as "kWh" or "g" into a Unit plus the SI prefix that was parsed,
 * and rescales decimal values between prefixes. GetUnitInfo scans the shared BaseUnitInfos table
 * in order and, for each entry, tries an exact symbol match, then a base-symbol match, then every
 * prefix symbol joined to the base symbol. ScaleToStandardUnit uses that result to convert a value
 * into the prefix the matching entry carries. GetUnit and GetSymbol are plain exact lookups in the
 * same table and know nothing of prefixes.
 */
using System;

namespace SOLSALIA.Common.Units
{
  /// <summary>
  /// One row of the symbol table; an entry takes part in prefix matching only if its Prefix was
  /// assigned.
  /// </summary>
  public class BaseUnitInfo
  {
    public Unit Unit;
    public string Symbol;
    private string baseSymbol;
    public string BaseSymbol
    {
      // Falls back to Symbol, so BaseSymbol differs from Symbol only for the kilogram and
      // kilogram-per-second entries, whose unprefixed forms are "g" and "g/s".
      get { return this.baseSymbol ?? this.Symbol; }
      set { this.baseSymbol = value; }
    }
    private SiPrefix prefix;
    public SiPrefix Prefix
    {
      get { return this.prefix; }
      // Any assignment, even SiPrefix.Base, turns on HasPrefix; entries that never set Prefix keep
      // Base as their prefix and are never matched with a prefix.
      set
      {
        this.prefix  = value;
        this.HasPrefix = true;
      }
    }
    public string Name;
    public bool HasPrefix;
  }

  public static class UnitConvert
  {
    /// <summary>
    /// Multiplies by 10^(source − target); for example, 5 with Kilo → Base gives powerDiff 3 and
    /// 5000, while Base → Kilo gives −3 and 0.005.
    /// </summary>
    public static decimal Scale(decimal value, SiPrefix sourcePrefix, SiPrefix targetPrefix)
    {
      int powerDiff = (int)sourcePrefix - (int)targetPrefix;
      if (powerDiff == 0)
        return value;

      // The power is computed as a double and then cast: a gap above 28 (for example Yotta →
      // Yocto, 48) is beyond decimal's range, so the cast throws OverflowException, and a very
      // negative gap casts to zero.
      decimal factor = (decimal)Math.Pow(10d, powerDiff);
      return factor * value;
    }

    /// <summary>
    /// Result of ScaleToStandardUnit: the value expressed in the matched entry's own prefix.
    /// </summary>
    public struct ConvertedValue
    {
      public decimal Value;
      public Unit Unit;
    }

    public static ConvertedValue ScaleToStandardUnit(decimal value, string unit)
    {
      UnitInfo unitInfo = GetUnitInfo(unit);
      // Entries without a prefix, such as time units, currency, unknown or blank symbols, return
      // the value unchanged, and so does a symbol already in the entry's prefix ("kg" stays kg).
      if (!unitInfo.Info.HasPrefix || unitInfo.Info.Prefix == unitInfo.Prefix)
      {
        return new ConvertedValue
        {
          Unit = unitInfo.Info.Unit,
          Value = value,
        };
      }
     
      // The parsed prefix minus the entry's prefix: "MWh" gives 6 − 0 = 6, so 2 becomes 2000000
      // Wh, and "g" gives 0 − 3 = −3, so 500 becomes 0.5 kg.
      int powerDiff = (int)unitInfo.Prefix - (int)unitInfo.Info.Prefix;
      return new ConvertedValue
      {
        Unit = unitInfo.Info.Unit,
        Value = 
          powerDiff != 0 
          ? value * (decimal)Math.Pow(10d, powerDiff) 
          : value,
      };
    }

    /// <summary>
    /// Matching is case sensitive, so "mW" is milli and "MW" is mega. For a given base symbol, the
    /// length check in GetUnitInfo lets at most one prefix fit.
    /// </summary>
    private static readonly SiPrefixInfo[] siPrefixes = 
    {
      new SiPrefixInfo
      {
        Name = "kilo",
        Symbol = "k",
        Prefix = SiPrefix.Kilo
      },
      new SiPrefixInfo
      {
        Name = "mega",
        Symbol = "M",
        Prefix = SiPrefix.Mega
      },
      new SiPrefixInfo
      {
        Name = "giga",
        Symbol = "G",
        Prefix = SiPrefix.Giga
      },
      new SiPrefixInfo
      {
        Name = "milli",
        Symbol = "m",
        Prefix = SiPrefix.Milli
      },
      new SiPrefixInfo
      {
        Name = "yotta",
        Symbol = "Y",
        Prefix = SiPrefix.Yotta
      },
      new SiPrefixInfo
      {
        Name = "zetta",
        Symbol = "Z",
        Prefix = SiPrefix.Zetta
      },
      new SiPrefixInfo
      {
        Name = "exa",
        Symbol = "E",
        Prefix = SiPrefix.Exa
      },
      new SiPrefixInfo
      {
        Name = "peta",
        Symbol = "P",
        Prefix = SiPrefix.Peta
      },
      new SiPrefixInfo
      {
        Name = "tera",
        Symbol = "T",
        Prefix = SiPrefix.Tera
      },
      new SiPrefixInfo
      {
        Name = "hecto",
        Symbol = "h",
        Prefix = SiPrefix.Hecto
      },
      new SiPrefixInfo
      {
        Name = "deka",
        Symbol = "da",
        Prefix = SiPrefix.Deka
      },
      new SiPrefixInfo
      {
        Name = "deci",
        Symbol = "d",
        Prefix = SiPrefix.Deci
      },
      new SiPrefixInfo
      {
        Name = "centi",
        Symbol = "c",
        Prefix = SiPrefix.Centi
      },
      new SiPrefixInfo
      {
        Name = "micro",
        Symbol = "µ",
        Prefix = SiPrefix.Micro
      },
      new SiPrefixInfo
      {
        Name = "nano",
        Symbol = "n",
        Prefix = SiPrefix.Nano
      },
      new SiPrefixInfo
      {
        Name = "pico",
        Symbol = "p",
        Prefix = SiPrefix.Pico
      },
      new SiPrefixInfo
      {
        Name = "femto",
        Symbol = "f",
        Prefix = SiPrefix.Femto
      },
      new SiPrefixInfo
      {
        Name = "atto",
        Symbol = "a",
        Prefix = SiPrefix.Atto
      },
      new SiPrefixInfo
      {
        Name = "zepto",
        Symbol = "z",
        Prefix = SiPrefix.Zepto
      },
      new SiPrefixInfo
      {
        Name = "yocto",
        Symbol = "y",
        Prefix = SiPrefix.Yocto
      },
    };

    /// <summary>
    /// Order matters: every lookup returns the first matching entry, so "m³" always gives
    /// CubicMeter and GetSymbol(Unit.Currency) gives "$". The array and its entries are shared,
    /// mutable objects, so changing one changes every later lookup.
    /// </summary>
    public static readonly BaseUnitInfo[] BaseUnitInfos = 
    { 
      new BaseUnitInfo { Unit = Unit.WattHour, Symbol = "Wh", Name = "watt-hour", Prefix = SiPrefix.Base, },
      new BaseUnitInfo { Unit = Unit.VarHour, Symbol = "varh", Name = "var-hour", Prefix = SiPrefix.Base, },
      new BaseUnitInfo { Unit = Unit.Watt, Symbol = "W", Name = "watt", Prefix = SiPrefix.Base, },
      new BaseUnitInfo { Unit = Unit.VoltAmpere, Symbol = "VA", Name = "volt-ampere", Prefix = SiPrefix.Base, },
      new BaseUnitInfo { Unit = Unit.Var, Symbol = "var", Name = "var", Prefix = SiPrefix.Base, },
      new BaseUnitInfo { Unit = Unit.VarHour, Symbol = "varh", Name = "var-hour", Prefix = SiPrefix.Base, },
      new BaseUnitInfo { Unit = Unit.VoltAmpereHour, Symbol = "VAh", Name = "volt-ampere-hour", Prefix = SiPrefix.Base, },
      new BaseUnitInfo { Unit = Unit.Ampere, Symbol = "A", Name = "ampere", Prefix = SiPrefix.Base },
      new BaseUnitInfo { Unit = Unit.Volt, Symbol = "V", Name = "volt", Prefix = SiPrefix.Base },
      new BaseUnitInfo { Unit = Unit.AmpereHour, Symbol = "Ah", Name = "amperer hour", Prefix = SiPrefix.Base },
      new BaseUnitInfo { Unit = Unit.Year, Symbol = "a", Name = "year" },
      new BaseUnitInfo { Unit = Unit.Month, Symbol = "mo", Name = "month" },
      new BaseUnitInfo { Unit = Unit.Week, Symbol = "wk", Name = "week" },
      new BaseUnitInfo { Unit = Unit.Day, Symbol = "d", Name = "day" },
      new BaseUnitInfo { Unit = Unit.Hour, Symbol = "h", Name = "hour" },
      new BaseUnitInfo { Unit = Unit.Minute, Symbol = "min.", Name = "minute" },
      new BaseUnitInfo { Unit = Unit.Second, Symbol = "sec.", Name = "second" },
      new BaseUnitInfo { Unit = Unit.DegreeAngle, Symbol = "°", Name = "degree"  },
      new BaseUnitInfo { Unit = Unit.DegreeCelsius, Symbol = "°C", Name = "degree celsius"  },
      new BaseUnitInfo { Unit = Unit.Currency, Symbol = "$", Name = "dollar" },
      new BaseUnitInfo { Unit = Unit.Currency, Symbol = "", Name = "currency" },
      new BaseUnitInfo { Unit = Unit.Currency, Symbol = "€", Name = "euro", },
      new BaseUnitInfo { Unit = Unit.Currency, Symbol = "€", Name = "euro", },
      new BaseUnitInfo { Unit = Unit.Meter, Symbol = "m", Name = "meter", Prefix = SiPrefix.Base,  },
      new BaseUnitInfo { Unit = Unit.MeterPerSecond, Symbol = "m/s", Name = "meter per second",  },
      new BaseUnitInfo { Unit = Unit.CubicMeter, Symbol = "m³", Name = "cubic meter", },
      new BaseUnitInfo { Unit = Unit.CubicMeterCorrected, Symbol = "m³", Name = "cubic meter", },
      new BaseUnitInfo { Unit = Unit.CubicMeterPerHourUncorrected, Symbol = "m³/h", Name = "cubic meter per hour", },
      new BaseUnitInfo { Unit = Unit.CubicMeterPerHourCorrected, Symbol = "m³/h", Name = "cubic meter per hour", },
      new BaseUnitInfo { Unit = Unit.CubicMeterPerDayUncorrected, Symbol = "m³/d", Name = "cubic meter per day",  },
      new BaseUnitInfo { Unit = Unit.CubicMeterPerDayCorrected, Symbol = "m³/d", Name = "cubic meter per day",  },
      new BaseUnitInfo { Unit = Unit.Litre, Symbol = "l", Name = "liter", Prefix = SiPrefix.Base},
      new BaseUnitInfo { Unit = Unit.KiloGram, Symbol = "kg", Name = "kilogram", Prefix = SiPrefix.Kilo, BaseSymbol = "g" },
      new BaseUnitInfo { Unit = Unit.Newton, Symbol = "N", Name = "newton", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.NewtonMeter, Symbol = "Nm", Name = "newtonmeter", },
      new BaseUnitInfo { Unit = Unit.Pascal, Symbol = "Pa", Name = "pascal", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.Bar, Symbol = "bar", Name = "bar", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.Joule, Symbol = "J", Name = "joule", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.JoulePerHour, Symbol = "J/h", Name = "joule per hour", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.Coulomb, Symbol = "C", Name = "coulomb", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.VoltPerMeter, Symbol = "V/m", Name = "volt per meter", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.Farad, Symbol = "F", Name = "farad", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.Ohm, Symbol = "Ω", Name = "ohm", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.Resistivity, Symbol = "Ωm²/m", Name = "", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.Weber, Symbol = "Wb", Name = "weber", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.Tesla, Symbol = "T", Name = "tesla", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.AmperPerMeter, Symbol = "A/m", Name = "ampere per meter", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.Henry, Symbol = "H", Name = "henry", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.Hertz, Symbol = "Hz", Name = "hertz", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.VoltSquaredHours, Symbol = "V²h", Name = "volt-squared-hours", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.AmpereSquaredHours, Symbol = "A²h", Name = "ampere-squared-hours", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.KilogramPerSecond, Symbol = "kg/s", Name = "kilogram per second", Prefix = SiPrefix.Kilo, BaseSymbol = "g/s", }, 
      new BaseUnitInfo { Unit = Unit.Siemens, Symbol = "S", Name = "siemens", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.Kelvin, Symbol = "K", Name = "kelvin", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.Percent, Symbol = "%", Name = "percentage", }, 
      new BaseUnitInfo { Unit = Unit.WatthourPerCubicmeter, Symbol = "Wh/m³", Name = "energy per volume", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.JoulePerCubicmeter, Symbol = "J/m³", Name = "", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.MolePercent, Symbol = "Mol %", Name = "mole percent", }, 
      new BaseUnitInfo { Unit = Unit.GramPerCubicmeter, Symbol = "g/m³", Name = "gram per cubic meter", Prefix = SiPrefix.Base, }, 
      new BaseUnitInfo { Unit = Unit.PascalSecond, Symbol = "Pa s", Name = "pascal second", }, 
    };


    /// <summary>
    /// Each entry is fully tested (exact, base, prefixed) before the next one, so an earlier
    /// entry's prefixed match wins over a later entry's exact symbol.
    /// </summary>
    public static UnitInfo GetUnitInfo(string symbol)
    {
      if (string.IsNullOrWhiteSpace(symbol))
      {
        return new UnitInfo 
        {
          Info = new BaseUnitInfo
          {
            Unit = Unit.UnitlessOrCount,
            Symbol = string.Empty,
            Name = string.Empty,
          },
        };
      }

      foreach (var unitInfo in BaseUnitInfos)
      {
        // Returns the entry's own prefix, so "kg" yields KiloGram with Kilo and needs no scaling.
        if (unitInfo.Symbol == symbol)
        {
          return new UnitInfo
          {
            Info = unitInfo,
            Prefix = unitInfo.Prefix,
          };
        }

        // An unprefixed base form: "g" yields KiloGram with Base, which ScaleToStandardUnit then
        // divides by 1000.
        if (unitInfo.BaseSymbol == symbol)
        {
          return new UnitInfo
          {
            Info = unitInfo,
            Prefix = SiPrefix.Base,
          };
        }

        if (unitInfo.HasPrefix)
        {
          foreach (SiPrefixInfo prefix in siPrefixes)
          {
            // The lengths must add up exactly, so the prefix and base together fill the whole
            // symbol: "kWh" is 1 + 2 = 3 characters and resolves to WattHour with Kilo, while "dm"
            // (2 + 1 ≠ 2) fits deci, not deka.
            if (prefix.Symbol.Length + unitInfo.BaseSymbol.Length == symbol.Length
              && symbol.EndsWith(unitInfo.BaseSymbol)
              && symbol.StartsWith(prefix.Symbol))
            {
              return
                  new UnitInfo
                  {
                    Info = unitInfo,
                    Prefix = prefix.Prefix,
                  };
            }
          }
        }
      }

      // HasPrefix stays false here, so ScaleToStandardUnit passes the value through unchanged.
      return new UnitInfo 
      {
        Info = new BaseUnitInfo
        {
          Unit = Unit.OtherUnit,
          Symbol = symbol,
          Name = string.Empty,
        },
      };
    }


    /// <summary>
    /// Exact match on Symbol only: "kWh" or "g" gives None, because prefixes and base symbols are
    /// not considered.
    /// </summary>
    public static Unit GetUnit(string symbol)
    {
      foreach (BaseUnitInfo unitInfo in BaseUnitInfos)
      {
        if (unitInfo.Symbol == symbol)
          return unitInfo.Unit;
      }
      return Unit.None;
    }

    /// <summary>
    /// Returns the first entry's symbol for the unit, or an empty string when no entry has it, such
    /// as UnitlessOrCount.
    /// </summary>
    public static string GetSymbol(Unit unit)
    {
      foreach (BaseUnitInfo unitInfo in BaseUnitInfos)
      {
        if (unitInfo.Unit == unit)
          return unitInfo.Symbol;
      }
      return string.Empty;
    }
  }
}
