/*
 * Static helpers that format a double or an X/Y pair as text, and parse text back. Each one hands
 * the settings of the given Format to that format's own NumericValueConverter.
 */
using Rendario.Common.Types;
using Rendario.Common.Types.Processing;
using Plugin.SEM.Interfaces;
using System;
using Rendario.Applications.Common;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Formating
{
    public class Formatter
    {
        static public string ValueToString(double value, Rendario.Common.Types.Unit unit, Format format)
        {
            return format.NumericValueConverter.ConvertBack(value, unit, format.PhysicalValueFormat, format.MinimumSIPrefix, format.MaximumSIPrefix, format.DefaultSIPrefix, format.NumberOfDigits, format.Precision, format.MaximumMagnitude);
        }

        static public double StringToValue(string value, Rendario.Common.Types.Unit unit, Format format)
        {
            // Parsing uses only the format's default prefix; the prefix bounds, digit count and
            // precision used for display play no part here.
            return format.NumericValueConverter.Convert(value, unit, format.DefaultSIPrefix);
        }

        static public string DoublePairToString(DoublePair value, Rendario.Common.Types.Unit unit, Format format)
        {
            string strX = format.NumericValueConverter.ConvertBack(value.X, unit, format.PhysicalValueFormat, format.MinimumSIPrefix, format.MaximumSIPrefix, format.DefaultSIPrefix, format.NumberOfDigits, format.Precision, format.MaximumMagnitude);
            string strY = format.NumericValueConverter.ConvertBack(value.Y, unit, format.PhysicalValueFormat, format.MinimumSIPrefix, format.MaximumSIPrefix, format.DefaultSIPrefix, format.NumberOfDigits, format.Precision, format.MaximumMagnitude);
            // Each coordinate is converted separately with the same unit and format. A NaN
            // coordinate shows as whatever the converter returns for NaN, and the two results are
            // joined as X=a, Y=b.
            return String.Format("X={0}, Y={1}", strX, strY);
        }
    }
}
