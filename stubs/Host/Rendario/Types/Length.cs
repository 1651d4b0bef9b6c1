// Replacement for the maker's types library: a length with its unit.
using System;

namespace Rendario.Types
{
    public class Length
    {
        private readonly double meters;

        public Length(double value, LinearUnit unit)
        {
            meters = value * Factor(unit);
        }

        public double GetValue(LinearUnit unit)
        {
            return meters / Factor(unit);
        }

        public static Length operator *(Length length, double factor)
        {
            return new Length(length.meters * factor, LinearUnit.Meters);
        }

        private static double Factor(LinearUnit unit)
        {
            switch (unit)
            {
                case LinearUnit.Millimeters: return 1e-3;
                case LinearUnit.Micrometers: return 1e-6;
                case LinearUnit.Nanometers: return 1e-9;
                default: return 1;
            }
        }
    }
}
