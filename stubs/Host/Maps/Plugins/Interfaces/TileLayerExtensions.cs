// Stand-in for the host's plug-in SDK: a tile layer's pixel format. It is an extension so that a class that
// implements ITileLayer names no WPF type and loads where WPF is missing.
using System.Windows.Media;

namespace Maps.Plugins.Interfaces
{
    public static class TileLayerExtensions
    {
        extension(ITileLayer tileLayer)
        {
            public PixelFormat PixelFormat
            {
                get => tileLayer.BitsPerPixel == 16 ? PixelFormats.Gray16 : PixelFormats.Gray8;
                set => tileLayer.BitsPerPixel = value.BitsPerPixel;
            }
        }
    }
}
