// Stand-in for the host's plug-in SDK: a named group (canvas) of layers.
using System.Collections.Generic;

namespace Maps.Plugins.Interfaces
{
    public interface ILayerGroup : ILayer
    {
        string Name { get; }

        IEnumerable<ILayer> Layers { get; }
    }
}
