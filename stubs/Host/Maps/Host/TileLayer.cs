// Stand-in for the host program: a tile layer with its number of focal planes.
using System;
using Maps.Plugins.Interfaces;

namespace Maps.Host
{
    public class TileLayer : ITileLayer
    {
        public Guid Guid { get; } = Guid.NewGuid();

        public int Planes { get; set; } = 1;
    }
}
