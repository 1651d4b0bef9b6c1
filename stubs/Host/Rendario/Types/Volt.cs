// Replacement for the maker's types library: a voltage.
namespace Rendario.Types
{
    public class Volt
    {
        public Volt(double value, VoltUnit unit)
        {
            RawValue = value;
        }

        /// <summary>The voltage in volts.</summary>
        public double RawValue { get; }
    }
}
