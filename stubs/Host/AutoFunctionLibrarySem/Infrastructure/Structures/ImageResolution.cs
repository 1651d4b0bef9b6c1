// Replacement for the maker's autofunction library: an image's size in pixels.
using AutoFunctionLibrarySem.Interfaces.Structures;

namespace AutoFunctionLibrarySem.Infrastructure.Structures
{
    public class ImageResolution : IImageResolution
    {
        public ImageResolution(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public override string ToString() => Width + " x " + Height;
    }
}
