// Replacement for the maker's types library: a length with its unit.
using System;
using System.Globalization;

namespace Rendario.Types
{
    public class Length
    {
        private readonly double meters;

        public Length(double value, LinearUnit unit)
        {
            meters = value * Factor(unit);
        }

        /// <summary>A length in meters.</summary>
        public Length(double meters)
            : this(meters, LinearUnit.Meters)
        {
        }

        public static Length Zero { get; } = new Length(0, LinearUnit.Meters);

        public double GetValue(LinearUnit unit)
        {
            return meters / Factor(unit);
        }

        /// <summary>The length in meters.</summary>
        public double RawValue => meters;

        /// <summary>The length in meters.</summary>
        public static explicit operator double(Length length) => length.meters;

        public static Length operator *(Length length, double factor) => new Length(length.meters * factor, LinearUnit.Meters);

        public static Length operator *(double factor, Length length) => length * factor;

        public static Length operator /(Length length, double divisor) => new Length(length.meters / divisor, LinearUnit.Meters);

        public static Length operator +(Length first, Length second) => new Length(first.meters + second.meters, LinearUnit.Meters);

        public static Length operator -(Length first, Length second) => new Length(first.meters - second.meters, LinearUnit.Meters);

        public static bool operator ==(Length first, Length second) => ReferenceEquals(first, null) ? ReferenceEquals(second, null) : first.Equals(second);

        public static bool operator !=(Length first, Length second) => !(first == second);

        public static bool operator <(Length first, Length second) => first.meters < second.meters;

        public static bool operator >(Length first, Length second) => first.meters > second.meters;

        public static bool operator <=(Length first, Length second) => first.meters <= second.meters;

        public static bool operator >=(Length first, Length second) => first.meters >= second.meters;

        public override bool Equals(object obj) => obj is Length other && other.meters == meters;

        public override int GetHashCode() => meters.GetHashCode();

        /// <summary>The value in the largest of mm, µm and nm that keeps it at 1 or more, in the given number format.</summary>
        public string ToString(string format)
        {
            var unit = Math.Abs(meters) >= 1e-3 ? LinearUnit.Millimeters : Math.Abs(meters) >= 1e-6 ? LinearUnit.Micrometers : LinearUnit.Nanometers;
            var symbol = unit == LinearUnit.Millimeters ? "mm" : unit == LinearUnit.Micrometers ? "µm" : "nm";
            return GetValue(unit).ToString(format, CultureInfo.InvariantCulture) + " " + symbol;
        }

        public override string ToString() => ToString("0.####");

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
