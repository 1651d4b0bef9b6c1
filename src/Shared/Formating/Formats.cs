/*
 * Holds shared display settings for SEM quantities: for each one a Unit field and a Format field,
 * which is the pair the Formatter methods take to turn a value into text or back. The values are
 * plain static fields, not readonly, so reassigning one changes the format seen by every caller
 * that reads it afterwards.
 */
using Rendario.Common.Types;
using SIPrefix = Rendario.Common.Types.SIPrefix;
using Rendario.Common.Types.Processing;


namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Formating
{
    public class Formats
    {
        static public Unit DwellTimeUnit = Rendario.Common.Types.Unit.Second;
        /// <summary>
        /// As ConvertBack handles it, an SI format is rendered with the format's digit count and no
        /// precision. The SIUsingPrecision formats below are rendered with three digits plus their
        /// precision.
        /// </summary>
        static public Format DwellTimeFormat = new Format(SIValueFormat.SI, SIPrefix.Pico, SIPrefix.Tera, 0, 1, 0.0, SIPrefix.Micro);

        static public Unit HFWUnit = Rendario.Common.Types.Unit.Meter;
        static public Format HFWFormat = new Format(SIValueFormat.SIUsingPrecision, SIPrefix.Nano, SIPrefix.Milli, 0, 1e-9, 0.0, SIPrefix.Micro);
        static public Unit PixelSizeUnit = Rendario.Common.Types.Unit.Meter;
        static public Format PixelSizeFormat = new Format(SIValueFormat.SIUsingPrecision, SIPrefix.Pico, SIPrefix.Tera, 0, 1e-12, 0.0, SIPrefix.Nano);

        static public Unit BeamCurrentUnit = Rendario.Common.Types.Unit.Ampere;
        /// <summary>
        /// BeamCurrentFormat is the only SIUsingSignificantDigits format here. ConvertBack renders
        /// that kind from the digit count alone, so its prefix bounds do not shape the displayed
        /// text. Its default prefix still applies when StringToValue parses input.
        /// </summary>
        static public Format BeamCurrentFormat = new Format(SIValueFormat.SIUsingSignificantDigits, SIPrefix.Nano, SIPrefix.Tera, 2, 1, 0.0, SIPrefix.Pico);

        static public Unit HighVoltageUnit = Rendario.Common.Types.Unit.Volt;
        static public Format HighVoltageFormat = new Format(SIValueFormat.SIUsingPrecision, SIPrefix.Unity, SIPrefix.Kilo, 0, 10, 0.0, SIPrefix.Kilo);

        static public Unit SliceDepthAndThicknessUnit = Rendario.Common.Types.Unit.Meter;
        static public Format SliceDepthFormat = new Format(SIValueFormat.SIUsingPrecision, SIPrefix.Nano, SIPrefix.Milli, 0, 1e-9, 0.0, SIPrefix.Nano);
        /// <summary>
        /// Slice depth and slice thickness share one unit field but have separate formats. The
        /// thickness format passes Nano as both of its prefix arguments, where the depth format
        /// passes Nano and Milli.
        /// </summary>
        static public Format SliceThicknessFormat = new Format(SIValueFormat.SIUsingPrecision, SIPrefix.Nano, SIPrefix.Nano, 0, 1e-8, 0.0, SIPrefix.Nano);

        static public Unit LandingEnergyUnit = Rendario.Common.Types.Unit.ElectronVolt;
        static public Format LandingEnergyFormat = new Format(SIValueFormat.SIUsingPrecision, SIPrefix.Unity, SIPrefix.Kilo, 0, 10, 0.0, SIPrefix.Kilo);

        static public Unit WDUnit = Rendario.Common.Types.Unit.Meter;
        static public Format WDFormat = new Format(SIValueFormat.SIUsingPrecision, SIPrefix.Nano, SIPrefix.Milli, 0, 1e-9, 0.0, SIPrefix.Micro);

        static public Unit StgePositionUnit = Rendario.Common.Types.Unit.Meter;
        static public Format StgePositionFormat = new Format(SIValueFormat.SIUsingPrecision, SIPrefix.Nano, SIPrefix.Milli, 0, 1e-7, 0.0, SIPrefix.Micro);

        static public Unit PercentageUnit = Rendario.Common.Types.Unit.Percent;
        /// <summary>
        /// Percentage and scan rotation use the shorter constructor, which takes no trailing prefix
        /// argument.
        /// </summary>
        static public Format PercentageFormat = new Format(SIValueFormat.SI, SIPrefix.Pico, SIPrefix.Tera, 0, 1, 0.0);

        static public Unit ScanRotationUnit = Rendario.Common.Types.Unit.DegreeAngle;
        static public Format ScanRotationFormat = new Format(SIValueFormat.SI, SIPrefix.Pico, SIPrefix.Tera, 0, 1, 0.0);

        static public Unit FeedAxisUnit = Rendario.Common.Types.Unit.Meter;
        static public Format FeedAxisFormat = new Format(SIValueFormat.SIUsingPrecision, SIPrefix.Milli, SIPrefix.Milli, 0, 1e-9, 0.0, SIPrefix.Milli);
    }
}
