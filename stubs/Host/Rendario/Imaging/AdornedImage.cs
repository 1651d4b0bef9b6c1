// Replacement for the maker's imaging library: an 8-bit grey image with the metadata of its acquisition.
using System;
using Rendario.Common.Metadata;

namespace Rendario.Imaging
{
    public class AdornedImage : IDisposable
    {
        public AdornedImage(int width, int height, byte[] pixels, ImageMetadata metadata)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
            Metadata = metadata;
        }

        public int Width { get; }

        public int Height { get; }

        public byte[] Pixels { get; private set; }

        public ImageMetadata Metadata { get; }

        public void Dispose()
        {
            Pixels = null;
        }
    }
}
