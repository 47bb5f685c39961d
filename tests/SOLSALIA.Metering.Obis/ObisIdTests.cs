using System.Collections.Generic;
using SOLSALIA.Metering.Obis;
using Xunit;

namespace Tests.Obis
{
    public class ObisIdTests
    {
        /// <summary>
        /// Groups missing from the text are filled in: A and B become 0 and F becomes 255. So "1.5"
        /// packs as 0.0:1.5.0*255.
        /// </summary>
        [Theory]
        [InlineData("1-0:1.8.0*255", 0x0100010800FFUL)]
        [InlineData("1.8.0", 0x0000010800FFUL)]
        [InlineData("0.9.1", 0x0000000901FFUL)]
        [InlineData("1.5", 0x0000010500FFUL)]
        [InlineData("1-0:1.8.1", 0x0100010801FFUL)]
        public void ParsesObisText(string text, ulong expected)
        {
            Assert.Equal(expected, (ulong)new ObisId(text));
        }

        /// <summary>
        /// 300 does not fit a group byte, and "P.01" and "" do not match the pattern. Each one
        /// gives the Invalid value rather than an exception.
        /// </summary>
        [Theory]
        [InlineData("P.01")]
        [InlineData("1.8.300")]
        [InlineData("")]
        public void TextThatIsNoObisIdIsInvalid(string text)
        {
            var id = new ObisId(text);
            Assert.Equal(ObisId.Invalid, id);
            Assert.False(id.Valid);
        }

        [Fact]
        public void GroupsBytesAndTextRoundTrip()
        {
            var id = new ObisId(0x8181C7C7FE06UL);
            Assert.Equal(new byte[] { 0x81, 0x81, 0xC7, 0xC7, 0xFE, 0x06 }, id.ToArray());
            Assert.Equal(id, new ObisId(id.ToArray()));
            Assert.Equal(id, ObisId.Parse(id.ToArray()));
            Assert.Equal(id, new ObisId(129, 129, 199, 199, 254, 6));
            Assert.Equal("8181C7C7FE06", id.ToHexString());
            Assert.Equal("129-129:199.199.254*6", id.ToString());
            Assert.Equal(ObisMedium.Electricity, new ObisId(1, 0, 1, 8, 0, 255).Medium);

            // The copy constructor gives an independent value, so changing E and F on the copy
            // leaves id unchanged.
            var copy = new ObisId(id);
            copy.E = 0xFD;
            copy.F = 0;
            Assert.Equal(0x8181C7C7FD00UL, (ulong)copy);
            Assert.Equal(0x8181C7C7FE06UL, (ulong)id);
        }

        [Fact]
        public void BitsAboveTheSixGroupsKeepIdsApart()
        {
            // 282574505640191 is 0x0100010800FF plus 2^48. The six group bytes match plain, but
            // the extra bit makes the two ids unequal and gives them separate dictionary keys.
            ObisId signed = 282574505640191UL;
            ObisId plain = 0x0100010800FFUL;

            Assert.NotEqual(plain, signed);
            Assert.Equal(plain.ToArray(), signed.ToArray());
            Assert.Equal(282574505640191UL, (ulong)signed);
            var dictionary = new Dictionary<ObisId, int> { { plain, 1 }, { signed, 2 } };
            Assert.Equal(2, dictionary[new ObisId(282574505640191UL)]);
            Assert.True(signed.Valid);
            Assert.False(SOLSALIA.Metering.Obis.Obis.Void.Valid);
        }

        [Fact]
        public void CompareToChecksSelectedGroupsOnly()
        {
            var id = new ObisId(8, 0, 0, 1, 2, 255);
            // 0x10200 packs as A=0, B=0, C=0, D=1, E=2, F=0. C, D and E match id (0, 1, 2). Adding
            // A makes the check fail because id has A=8.
            Assert.True(id.CompareTo(new ObisId(0x10200UL), ObisIdMembers.C | ObisIdMembers.D | ObisIdMembers.E));
            Assert.False(id.CompareTo(new ObisId(0x10200UL), ObisIdMembers.A | ObisIdMembers.C));
        }

        [Fact]
        public void ToTextNamesKnownIds()
        {
            Assert.Equal("Public Key", ((ObisId)0x8181C78203FFUL).ToText());
            Assert.Equal("Σ Wirkleistung+, Zeitintegral 1 (Tarif 1)", new ObisId(1, 0, 1, 8, 1, 255).ToText());
            Assert.Equal("Seriennummer", new ObisId(0, 0, 96, 1, 0, 255).ToText());
            Assert.Equal("", new ObisId(5, 0, 1, 8, 0, 255).ToText());
        }
    }
}
