// Replacement for the maker's quantities library: a length as the microscope reports it.
namespace Rendario.Common.Quantities
{
    public class Length : Quantity
    {
        /// <summary>The length in meters.</summary>
        public Length(double meters)
            : base(meters)
        {
        }

        public Rendario.Types.Length ToRendarioType()
        {
            return new Rendario.Types.Length(Value, Rendario.Types.LinearUnit.Meters);
        }
    }
}
