// Stand-in for the host's plug-in SDK: the tile layer that the z-stack browser now shows.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    public class ZStackTileLayerChangedEventArgs : EventArgs
    {
        public ZStackTileLayerChangedEventArgs(ITileLayer newLayer)
        {
            NewLayer = newLayer;
        }

        public ITileLayer NewLayer { get; }
    }
}
