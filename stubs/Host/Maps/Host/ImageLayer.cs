// Stand-in for the host program: an image placed in the project at its field of view.
using System;
using Maps.Common.PerseusBase;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;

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

        public Position Origin { get; set; }

        public LayerPermission Permissions { get; set; } = LayerPermission.All;

        public LayerPixelFormat PixelFormat { get; set; } = new LayerPixelFormat(8);

        public string ImagePath { get; }

        public string Name { get; }

        public FovRectangle Fov { get; }
    }
}
