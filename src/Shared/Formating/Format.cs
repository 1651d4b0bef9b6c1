/*
 * Holds a fixed set of options for formatting a physical value: the SI output style, the allowed
 * range of SI prefixes with a default prefix, the digit count, the precision, a maximum magnitude
 * and the converter to use. The constructor sets every value, and its optional parameters supply
 * the defaults. All setters are private, so the options cannot change after construction.
 */
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared;
using Rendario.Common.Types;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Formating
{
    public class Format
    {
        public Format(SIValueFormat physicalValueFormat = SIValueFormat.SI, 
                      SIPrefix minimumSIPrefix = SIPrefix.Pico, 
                      SIPrefix maximumSIPrefix = SIPrefix.Tera,
                      int numberOfDigits = 0,
                      double precision = 1.0,
                      double maximumMagnitude = 0.0,
                      SIPrefix defaultSIPrefix = SIPrefix.None,
                      NumericValueConverter numericValueConverter = null)
        {
            PhysicalValueFormat = physicalValueFormat;
            MinimumSIPrefix = minimumSIPrefix;
            MaximumSIPrefix = maximumSIPrefix;
            NumberOfDigits = numberOfDigits;
            Precision = precision;
            MaximumMagnitude = maximumMagnitude;
            // A null converter falls back to the shared NumericValueConverter.Instance, so callers
            // may omit it and still get a converter.
            NumericValueConverter = numericValueConverter ?? NumericValueConverter.Instance;
            DefaultSIPrefix = defaultSIPrefix;
        }

        public SIValueFormat PhysicalValueFormat { get; private set; }
        public SIPrefix MinimumSIPrefix { get; private set; }
        public SIPrefix MaximumSIPrefix { get; private set; }
        public SIPrefix DefaultSIPrefix { get; private set; }
        public int NumberOfDigits { get; private set; }
        public double Precision { get; private set; }
        public double MaximumMagnitude { get; private set; }
        public NumericValueConverter NumericValueConverter { get; private set; }
    }
}
