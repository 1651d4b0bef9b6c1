// Stand-in for the host's plug-in SDK: one tile of a tile layer, where it lies in the grid, and its acquisition state.
using System;

namespace Maps.Plugins.Interfaces
{
    public interface ITile
    {
        Guid TileLayerGuid { get; }

        int Column { get; }

        int Row { get; }

        bool Acquired { get; }

        bool InProgress { get; }

        bool Queued { get; set; }
    }
}
