// Replacement for the maker's types library: a share in percent.
namespace Rendario.Types
{
    public struct Percentage
    {
        public Percentage(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }
}
