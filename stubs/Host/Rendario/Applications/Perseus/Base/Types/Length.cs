// Replacement for the maker's base library: a length in meters.
using System;

namespace Rendario.Applications.Perseus.Base.Types
{
    public struct Length
    {
        public Length(double meters)
        {
            Meters = meters;
        }

        public Length(double value, LengthUnit unit)
        {
            Meters = value / PerMeter(unit);
        }

        public enum LengthUnit
        {
            Meter,
            Millimeter,
            Micrometer,
            Nanometer,
        }

        public static Length FromMicrometers(double micrometers) => new Length(micrometers, LengthUnit.Micrometer);

        /// <summary>No length at all, unlike zero.</summary>
        public static Length Empty { get; } = new Length(double.NaN);

        public double Meters { get; }

        public double Micrometers => Meters * PerMeter(LengthUnit.Micrometer);

        public static Length operator /(Length length, double divisor) => new Length(length.Meters / divisor);

        public static Length operator -(Length first, Length second) => new Length(first.Meters - second.Meters);

        public static bool operator <(Length first, Length second) => first.Meters < second.Meters;

        public static bool operator >(Length first, Length second) => first.Meters > second.Meters;

        public static bool operator ==(Length first, Length second) => first.Meters.Equals(second.Meters);

        public static bool operator !=(Length first, Length second) => !(first == second);

        public override bool Equals(object obj) => obj is Length other && this == other;

        public override int GetHashCode() => Meters.GetHashCode();

        /// <summary>In µm, or empty for no length.</summary>
        public override string ToString() => double.IsNaN(Meters) ? string.Empty : Micrometers.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " µm";

        /// <summary>How many of the unit make a meter; dividing by it keeps whole units exact, as 10 µm is 1e-5 m.</summary>
        private static double PerMeter(LengthUnit unit)
        {
            switch (unit)
            {
                case LengthUnit.Millimeter: return 1e3;
                case LengthUnit.Micrometer: return 1e6;
                case LengthUnit.Nanometer: return 1e9;
                default: return 1;
            }
        }
    }
}
