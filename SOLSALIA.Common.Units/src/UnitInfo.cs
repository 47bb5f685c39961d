/*
 * Pairs a matched table entry with the SI prefix actually parsed from the symbol.
 */
namespace SOLSALIA.Common.Units
{
    public struct UnitInfo
    {
        public BaseUnitInfo Info;
        public SiPrefix Prefix;
    }
}
