// Replacement for the maker's types library: an angle with its unit.
using System.Globalization;

namespace Rendario.Types
{
    public class Angle
    {
        private readonly double degrees;

        public Angle(double value, AngleUnit unit)
        {
            degrees = value;
        }

        public double GetValue(AngleUnit unit)
        {
            return degrees;
        }

        public static bool operator <(Angle first, Angle second) => first.degrees < second.degrees;

        public static bool operator >(Angle first, Angle second) => first.degrees > second.degrees;

        /// <summary>In degrees, in the given number format.</summary>
        public string ToString(string format) => degrees.ToString(format, CultureInfo.InvariantCulture) + "°";
    }
}
