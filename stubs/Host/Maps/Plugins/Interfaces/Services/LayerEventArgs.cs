// Stand-in for the host's plug-in SDK: the layer that was added or removed.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    public class LayerEventArgs : EventArgs
    {
        public LayerEventArgs(ILayer layer)
        {
            Layer = layer;
        }

        public ILayer Layer { get; }
    }
}
