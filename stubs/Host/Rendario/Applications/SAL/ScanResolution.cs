// Replacement for the maker's microscope abstraction layer: a scan resolution in pixels.
namespace Rendario.Applications.SAL
{
    public struct ScanResolution
    {
        public ScanResolution(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }
}
