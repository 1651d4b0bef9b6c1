/*
 * Pins how Formatter converts between displayed text and SI values for each unit/format pair in
 * Formats. This covers unit prefixes, a default prefix when none is typed, NaN for unreadable
 * text, rounding on display and round-tripping.
 */
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Formating;
using Xunit;

namespace Tests
{
    public class FormatsTests
    {
        [Theory]
        [InlineData("12.5 µm", 12.5e-6)]
        [InlineData("12.5um", 12.5e-6)]
        [InlineData("3 mm", 3e-3)]
        [InlineData("2 m", 2)]
        [InlineData("40", 40e-6)]
        public void TextWithPrefixBecomesMeters(string text, double meters)
        {
            // µ and u both mean micro; a bare "40" is read in the HFW default prefix, giving 40
            // µm.
            Assert.Equal(meters, Formatter.StringToValue(text, Formats.HFWUnit, Formats.HFWFormat), 12);
        }

        [Fact]
        public void TextWithoutPrefixIsReadInTheDefaultPrefix()
        {
            // High voltage without a unit defaults to kilo, so "3" gives 3000 V, while an explicit
            // "500 V" stays 500.
            Assert.Equal(3000, Formatter.StringToValue("3", Formats.HighVoltageUnit, Formats.HighVoltageFormat), 9);
            Assert.Equal(500, Formatter.StringToValue("500 V", Formats.HighVoltageUnit, Formats.HighVoltageFormat), 9);
            Assert.Equal(100e-9, Formatter.StringToValue("100 ns", Formats.DwellTimeUnit, Formats.DwellTimeFormat), 15);
        }

        [Theory]
        [InlineData("abc")]
        [InlineData("")]
        [InlineData("12 kg")]
        public void UnparsableTextGivesNaN(string text)
        {
            // Text, empty input or an unknown unit such as kg all yield NaN rather than throwing.
            Assert.True(double.IsNaN(Formatter.StringToValue(text, Formats.HFWUnit, Formats.HFWFormat)));
        }

        [Fact]
        public void ValuesShowWithTheFormatsPrefixAndDigits()
        {
            // Display rounding differs by format: 12.3456 µm shows as 12.346 µm, 1234 V as 1.23
            // kV, 123.4 pA as 120 pA and 27 nm as 30 nm.
            Assert.Equal("12.346 µm", Formatter.ValueToString(12.3456e-6, Formats.HFWUnit, Formats.HFWFormat));
            Assert.Equal("1.23 kV", Formatter.ValueToString(1234, Formats.HighVoltageUnit, Formats.HighVoltageFormat));
            Assert.Equal("120 pA", Formatter.ValueToString(123.4e-12, Formats.BeamCurrentUnit, Formats.BeamCurrentFormat));
            Assert.Equal("100 ns", Formatter.ValueToString(100e-9, Formats.DwellTimeUnit, Formats.DwellTimeFormat));
            Assert.Equal("30 nm", Formatter.ValueToString(27e-9, Formats.SliceDepthAndThicknessUnit, Formats.SliceThicknessFormat));
            Assert.Equal("0.025 mm", Formatter.ValueToString(25e-6, Formats.FeedAxisUnit, Formats.FeedAxisFormat));
            Assert.Equal("X=1 µm, Y=-2 µm", Formatter.DoublePairToString(new global::Plugin.SEM.Interfaces.DoublePair { X = 1e-6, Y = -2e-6 }, Formats.HFWUnit, Formats.HFWFormat));
        }

        [Fact]
        public void NaNShowsAsDash()
        {
            Assert.Equal("-", Formatter.ValueToString(double.NaN, Formats.HFWUnit, Formats.HFWFormat));
        }

        [Fact]
        public void ShownTextReadsBackAsTheValue()
        {
            // The working distance shown as text parses back to 4.2 mm.
            var text = Formatter.ValueToString(4.2e-3, Formats.WDUnit, Formats.WDFormat);

            Assert.Equal(4.2e-3, Formatter.StringToValue(text, Formats.WDUnit, Formats.WDFormat), 12);
        }
    }
}
