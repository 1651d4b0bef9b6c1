// Stand-in for the host program: a named group of layers.
using System;
using System.Collections.Generic;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Host
{
    public class LayerGroup : ILayerGroup
    {
        public LayerGroup(string name)
        {
            Name = name;
        }

        public Guid Guid { get; } = Guid.NewGuid();

        public string Name { get; }

        public List<ILayer> Layers { get; } = new List<ILayer>();

        IEnumerable<ILayer> ILayerGroup.Layers => Layers;

        public Position Origin { get; set; }

        public LayerPermission Permissions { get; set; } = LayerPermission.All;

        public LayerPixelFormat PixelFormat { get; set; } = new LayerPixelFormat(8);
    }
}
