// Replacement for the maker's quantities library: a value in its base unit, which a plain number may be taken from.
namespace Rendario.Common.Quantities
{
    public abstract class Quantity
    {
        protected Quantity(double value)
        {
            Value = value;
        }

        /// <summary>The value in the quantity's base unit.</summary>
        public double Value { get; }

        public static explicit operator double(Quantity quantity)
        {
            return quantity.Value;
        }
    }
}
