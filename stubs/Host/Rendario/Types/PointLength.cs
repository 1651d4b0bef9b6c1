// Replacement for the maker's types library: a pair of lengths.
namespace Rendario.Types
{
    public struct PointLength
    {
        public PointLength(Length x, Length y)
        {
            X = x;
            Y = y;
        }

        public Length X { get; }

        public Length Y { get; }
    }
}
