// Stand-in for the host's plug-in SDK: a layer's pixel format, kept as its bits per pixel. It converts to and from
// WPF's PixelFormat, so that the host's layers name no WPF type and load where WPF is missing.
using System.Windows.Media;

namespace Maps.Plugins.DataTypes
{
    public struct LayerPixelFormat
    {
        public LayerPixelFormat(int bitsPerPixel)
        {
            BitsPerPixel = bitsPerPixel;
        }

        public int BitsPerPixel { get; }

        public static implicit operator LayerPixelFormat(PixelFormat format) => new LayerPixelFormat(format.BitsPerPixel);

        public static implicit operator PixelFormat(LayerPixelFormat format) => format.BitsPerPixel == 16 ? PixelFormats.Gray16 : PixelFormats.Gray8;
    }
}
