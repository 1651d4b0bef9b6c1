// Replacement for the maker's quantities library: a length as the microscope reports it.
namespace Rendario.Common.Quantities
{
    public class Length
    {
        public Length(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public Rendario.Types.Length ToRendarioType()
        {
            return new Rendario.Types.Length(Meters, Rendario.Types.LinearUnit.Meters);
        }
    }
}
