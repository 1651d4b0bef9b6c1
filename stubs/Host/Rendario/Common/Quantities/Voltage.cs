// Replacement for the maker's quantities library: a voltage as the microscope takes it.
namespace Rendario.Common.Quantities
{
    public class Voltage
    {
        public Voltage(double volts)
        {
            Volts = volts;
        }

        public double Volts { get; }
    }
}
