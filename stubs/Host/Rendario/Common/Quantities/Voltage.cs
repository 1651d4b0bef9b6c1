// Replacement for the maker's quantities library: a voltage, in volts, as the microscope takes it.
namespace Rendario.Common.Quantities
{
    public class Voltage : Quantity
    {
        public Voltage(double volts)
            : base(volts)
        {
        }
    }
}
