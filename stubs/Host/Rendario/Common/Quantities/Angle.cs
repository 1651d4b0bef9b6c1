// Replacement for the maker's quantities library: an angle, in degrees, as the microscope takes it.
namespace Rendario.Common.Quantities
{
    public class Angle : Quantity
    {
        public Angle(double degrees)
            : base(degrees)
        {
        }

        public static Angle operator +(Angle first, Angle second) => new Angle(first.Value + second.Value);
    }
}
