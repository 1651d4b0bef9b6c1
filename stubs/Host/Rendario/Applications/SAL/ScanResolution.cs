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

        /// <summary>No resolution: the project's default applies.</summary>
        public static ScanResolution NULL { get; } = new ScanResolution(0, 0);

        public int Width { get; }

        public int Height { get; }
    }
}
