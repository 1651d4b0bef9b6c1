// Stand-in for the host program: the layers of the open project.
using System;
using System.Collections.Generic;
using System.Linq;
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

        public ILayer GetLayer(Guid layerGuid)
        {
            return Layers.FirstOrDefault(layer => layer.Guid == layerGuid);
        }
    }
}
