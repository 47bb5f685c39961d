/*
 * Checks that ObisId.ToLabel gives English labels under the invariant culture, and that an id with
 * no known label gives an empty string.
 */
using System.Globalization;
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Obis.Labels;
using Xunit;

namespace Tests.Labels
{
    public class ObisToLabelTests
    {
        [Fact]
        public void LabelsFromResources()
        {
            var culture = CultureInfo.InvariantCulture;
            // The same id gives German text from ToText in ObisIdTests, so the culture passed here
            // picks the label language.
            Assert.Equal("Measurand Sum Active Power +, Time Integral 1 (Tariff 1)", new ObisId(1, 0, 1, 8, 1, 255).ToLabel(culture));
            Assert.Equal("Device ID 3", new ObisId(1, 0, 0, 0, 3, 255).ToLabel(culture));
            Assert.Equal("Info Push Enabled", new ObisId(1, 0, 94, 49, 1, 14).ToLabel(culture));
            // Group A is 5 here. No label is known for this id, so the result is an empty string
            // and no exception is thrown.
            Assert.Equal("", new ObisId(5, 0, 1, 8, 0, 255).ToLabel(culture));
        }
    }
}
