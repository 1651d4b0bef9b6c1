/*
 * Converts between text and doubles for physical values through SIFormatter. Convert parses with a
 * prefix hint and yields NaN on failure. ConvertBack picks one of three SIFormatter call shapes by
 * the SIValueFormat. The class holds no state, so the shared Instance behaves like any other
 * instance.
 */
using System;
using Rendario.Common.Types;
using Rendario.Common.Types.Processing;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Formating
{
    public class NumericValueConverter
    {
        public static readonly NumericValueConverter Instance = new NumericValueConverter();

        public double Convert(string valueText, Rendario.Common.Types.Unit unit, SIPrefix parsePrefix)
        {
            double parsedValue;
            if (SIFormatter.TryParse(valueText, unit, parsePrefix, out parsedValue))
            {
                return parsedValue;
            }
            return double.NaN;
        }

        public string ConvertBack(double value, Rendario.Common.Types.Unit unit, SIValueFormat physicalValueFormat, SIPrefix minimumSIPrefix, SIPrefix maximumSIPrefix, SIPrefix defaultSIPrefix, int digits, double precision, double maxMagnitude)
        {
            if (double.IsNaN(value))
            {
                // NaN is shown as a dash and never reaches SIFormatter. This includes the NaN that
                // Convert returns for unparsable text.
                return "-";
            }

            switch (physicalValueFormat)
            {
                case SIValueFormat.SI:
                    return SIFormatter.Format(value, unit, SIFormat.Default, minimumSIPrefix, maximumSIPrefix, defaultSIPrefix, digits, double.NaN, double.NaN, false);
                case SIValueFormat.SIUsingPrecision:
                    // The digits argument is ignored in this branch; three digits are always
                    // passed along with the precision.
                    return SIFormatter.Format(value, unit, SIFormat.Default, minimumSIPrefix, maximumSIPrefix, defaultSIPrefix, 3, precision, double.NaN, false);
                case SIValueFormat.SIUsingSignificantDigits:
                    // Only the digit count is passed here, so prefix bounds, default prefix and
                    // precision have no effect.
                    return SIFormatter.Format(value, unit, digits);
                default:
                    throw new ArgumentOutOfRangeException("physicalValueFormat");
            }
        }
    }
}
