// Replacement for the maker's types library: an angle with its unit.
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
    }
}
