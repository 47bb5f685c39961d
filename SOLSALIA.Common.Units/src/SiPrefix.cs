/*
 * Lists the SI prefixes, each set to its power of ten, so converting between two prefixes is
 * integer subtraction; SiPrefixInfo pairs a prefix with its name and symbol.
 */
namespace SOLSALIA.Common.Units
{
  public enum SiPrefix
  {
    Yotta = 24,
    Zetta = 21,
    Exa = 18,
    Peta = 15,
    Tera = 12,
    Giga = 9,
    Mega = 6,
    Kilo = 3,
    Hecto = 2,
    Deka = 1,
    Base = 0,
    Deci = -1,
    Centi = -2,
    Milli = -3,
    Micro = -6,
    Nano = -9,
    Pico = -12,
    Femto = -15,
    Atto = -18,
    Zepto = -21,
    Yocto = -24,
  }

  public struct SiPrefixInfo
  {
    public string Name;
    public string Symbol;
    public SiPrefix Prefix;
  }
}
