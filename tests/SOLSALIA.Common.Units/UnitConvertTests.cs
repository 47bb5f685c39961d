/*
 * Tests symbol parsing in UnitConvert and the scaling of prefixed values to the base unit.
 */
using SOLSALIA.Common.Units;
using Xunit;

namespace Tests.Units
{
    public class UnitConvertTests
    {
        [Fact]
        public void SymbolGivesUnitAndPrefixAndScalesToStandardUnit()
        {
            var info = UnitConvert.GetUnitInfo("kWh");
            Assert.Equal(Unit.WattHour, info.Info.Unit);
            Assert.Equal(SiPrefix.Kilo, info.Prefix);
            Assert.Equal(Unit.WattHour, UnitConvert.GetUnit("Wh"));
            Assert.Equal("Wh", UnitConvert.GetSymbol(Unit.WattHour));

            // The kilo prefix multiplies by 1000: 1.5 kWh becomes 1500 Wh.
            var converted = UnitConvert.ScaleToStandardUnit(1.5m, "kWh");
            Assert.Equal(Unit.WattHour, converted.Unit);
            Assert.Equal(1500m, converted.Value);
        }

        [Fact]
        public void UnknownSymbolIsOtherUnit()
        {
            // An unknown symbol gives OtherUnit in GetUnitInfo but None from GetUnit, and an empty
            // symbol counts as unitless.
            Assert.Equal(Unit.OtherUnit, UnitConvert.GetUnitInfo("furlong").Info.Unit);
            Assert.Equal(Unit.None, UnitConvert.GetUnit("furlong"));
            Assert.Equal(Unit.UnitlessOrCount, UnitConvert.GetUnitInfo("").Info.Unit);
        }
    }
}
