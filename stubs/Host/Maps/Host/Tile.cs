// Stand-in for the host program: one tile and its acquisition state, as the caller sets it.
using System;
using Maps.Plugins.Interfaces;

namespace Maps.Host
{
    public class Tile : ITile
    {
        public Guid TileLayerGuid { get; set; }

        public int Column { get; set; }

        public int Row { get; set; }

        public bool Acquired { get; set; }

        public bool InProgress { get; set; }

        public bool Queued { get; set; }
    }
}
