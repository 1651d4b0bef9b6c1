// Replacement for the maker's base library: a length in meters.
namespace Rendario.Applications.Perseus.Base.Types
{
    public struct Length
    {
        public Length(double meters)
        {
            Meters = meters;
        }

        /// <summary>No length at all, unlike zero.</summary>
        public static Length Empty { get; } = new Length(double.NaN);

        public double Meters { get; }

        public static Length operator /(Length length, double divisor) => new Length(length.Meters / divisor);

        public static bool operator ==(Length first, Length second) => first.Meters.Equals(second.Meters);

        public static bool operator !=(Length first, Length second) => !(first == second);

        public override bool Equals(object obj) => obj is Length other && this == other;

        public override int GetHashCode() => Meters.GetHashCode();
    }
}
