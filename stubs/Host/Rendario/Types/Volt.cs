// Replacement for the maker's types library: a voltage; two are equal when their values are.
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

        public static bool operator ==(Volt first, Volt second)
        {
            return first?.RawValue == second?.RawValue;
        }

        public static bool operator !=(Volt first, Volt second)
        {
            return !(first == second);
        }

        public override bool Equals(object obj)
        {
            return obj is Volt other && this == other;
        }

        public override int GetHashCode()
        {
            return RawValue.GetHashCode();
        }
    }
}
