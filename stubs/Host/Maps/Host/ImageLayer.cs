// Stand-in for the host program: an image placed in the project at its field of view.
using System;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;

namespace Maps.Host
{
    public class ImageLayer : ILayer
    {
        public ImageLayer(string imagePath, string name, FovRectangle fov)
        {
            ImagePath = imagePath;
            Name = name;
            Fov = fov;
        }

        public Guid Guid { get; } = Guid.NewGuid();

        public string ImagePath { get; }

        public string Name { get; }

        public FovRectangle Fov { get; }
    }
}
