// Replacement for the maker's autofunction library: a part of a frame, its sides as shares of the frame's.
namespace AutoFunctionLibrarySem.Interfaces.Structures
{
    public interface IReducedAreaLocation
    {
        double Width { get; }

        double Height { get; }
    }
}
