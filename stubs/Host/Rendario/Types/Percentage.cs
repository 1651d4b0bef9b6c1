// Replacement for the maker's types library: a share in percent.
using System.Globalization;

namespace Rendario.Types
{
    public class Percentage
    {
        public Percentage(double value)
        {
            RawValue = value;
        }

        /// <summary>The share in percent: 15 for 15 %.</summary>
        public double RawValue { get; }

        /// <summary>The share as a fraction: 0.15 for 15 %.</summary>
        public double ToDouble() => RawValue / 100;

        public static bool operator ==(Percentage first, Percentage second) => ReferenceEquals(first, null) ? ReferenceEquals(second, null) : first.Equals(second);

        public static bool operator !=(Percentage first, Percentage second) => !(first == second);

        public static bool operator <(Percentage first, Percentage second) => first.RawValue < second.RawValue;

        public static bool operator >(Percentage first, Percentage second) => first.RawValue > second.RawValue;

        public override bool Equals(object obj) => obj is Percentage other && other.RawValue == RawValue;

        public override int GetHashCode() => RawValue.GetHashCode();

        public override string ToString() => RawValue.ToString(CultureInfo.InvariantCulture) + " %";
    }
}
