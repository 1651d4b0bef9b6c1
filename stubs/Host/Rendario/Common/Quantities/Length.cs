// Replacement for the maker's quantities library: a length as the microscope reports it.
namespace Rendario.Common.Quantities
{
    public class Length
    {
        public Length(double meters)
        {
            Value = meters;
        }

        /// <summary>The length in meters.</summary>
        public double Value { get; }

        public Rendario.Types.Length ToRendarioType()
        {
            return new Rendario.Types.Length(Value, Rendario.Types.LinearUnit.Meters);
        }
    }
}
