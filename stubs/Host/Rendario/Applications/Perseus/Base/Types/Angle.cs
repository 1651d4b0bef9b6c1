// Replacement for the maker's base library: an angle in degrees.
namespace Rendario.Applications.Perseus.Base.Types
{
    public struct Angle
    {
        public Angle(double degrees)
        {
            Degrees = degrees;
        }

        public double Degrees { get; }

        public override string ToString() => Degrees.ToString(System.Globalization.CultureInfo.InvariantCulture) + "°";
    }
}
