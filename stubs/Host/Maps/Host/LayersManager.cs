// Stand-in for the host program: the layers of the open project.
using System.Collections.Generic;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Host
{
    public class LayersManager : ILayersManagerService
    {
        public List<ILayer> Layers { get; } = new List<ILayer>();

        public ILayer ImportImage(string imagePath, string name, FovRectangle fov)
        {
            var layer = new ImageLayer(imagePath, name, fov);
            Layers.Add(layer);
            return layer;
        }
    }
}
