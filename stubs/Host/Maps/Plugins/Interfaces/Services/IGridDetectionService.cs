// Stand-in for the host's plug-in SDK: the tile layers found to be grids (e.g. of a sample holder).
using System;
using System.Collections.Generic;

namespace Maps.Plugins.Interfaces.Services
{
    public interface IGridDetectionService
    {
        IList<ITileLayer> GridTileLayers { get; }

        event EventHandler GridTileLayersChanged;
    }
}
