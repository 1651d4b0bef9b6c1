// Replacement for the maker's autofunction library: a part of a frame, its sides as shares of the frame's.
namespace AutoFunctionLibrarySem.Interfaces.Structures
{
    public class ReducedAreaLocation : IReducedAreaLocation
    {
        public ReducedAreaLocation(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }
    }
}
