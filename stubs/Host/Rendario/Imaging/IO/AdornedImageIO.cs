// Replacement for the maker's imaging library: writes an image as an uncompressed 8-bit grey TIFF and reads it back.
using System;
using System.IO;

namespace Rendario.Imaging.IO
{
    public static class AdornedImageIO
    {
        private const int HeaderAndDirectory = 8 + 2 + 8 * 12 + 4;

        public static void Save(string path, AdornedImage image)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write((byte)'I');
                writer.Write((byte)'I');
                writer.Write((ushort)42);
                writer.Write(8u);
                writer.Write((ushort)8);
                Entry(writer, 256, 4, (uint)image.Width);
                Entry(writer, 257, 4, (uint)image.Height);
                Entry(writer, 258, 3, 8);
                Entry(writer, 259, 3, 1);
                Entry(writer, 262, 3, 1);
                Entry(writer, 273, 4, HeaderAndDirectory);
                Entry(writer, 278, 4, (uint)image.Height);
                Entry(writer, 279, 4, (uint)image.Pixels.Length);
                writer.Write(0u);
                writer.Write(image.Pixels);
            }
        }

        public static AdornedImage Load(string path)
        {
            var data = File.ReadAllBytes(path);
            if (data.Length < HeaderAndDirectory || data[0] != 'I' || BitConverter.ToUInt16(data, 2) != 42)
            {
                throw new InvalidDataException("Not a little-endian TIFF file: " + path);
            }
            var directory = (int)BitConverter.ToUInt32(data, 4);
            int width = 0, height = 0, offset = 0, count = 0;
            for (var i = 0; i < BitConverter.ToUInt16(data, directory); i++)
            {
                var entry = directory + 2 + i * 12;
                var value = (int)BitConverter.ToUInt32(data, entry + 8);
                switch (BitConverter.ToUInt16(data, entry))
                {
                    case 256: width = value; break;
                    case 257: height = value; break;
                    case 273: offset = value; break;
                    case 279: count = value; break;
                }
            }
            var pixels = new byte[count];
            Array.Copy(data, offset, pixels, 0, count);
            return new AdornedImage(width, height, pixels, null);
        }

        private static void Entry(BinaryWriter writer, ushort tag, ushort type, uint value)
        {
            writer.Write(tag);
            writer.Write(type);
            writer.Write(1u);
            writer.Write(value);
        }
    }
}
