// Replacement for the maker's types library: a rectangle in lengths, its top edge above its bottom.
namespace Rendario.Types
{
    public struct RectangleLength
    {
        public Length Left { get; }

        public Length Top { get; }

        public Length Width { get; }

        public Length Height { get; }

        public Length Right => Left + Width;
    }
}
