// Replacement for the maker's autofunction library: an image's size in pixels.
namespace AutoFunctionLibrarySem.Interfaces.Structures
{
    public interface IImageResolution
    {
        int Width { get; }

        int Height { get; }
    }
}
