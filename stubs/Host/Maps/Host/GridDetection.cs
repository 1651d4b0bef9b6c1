// Stand-in for the host program: the grid layers that the caller marks as found.
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Host
{
    public class GridDetection : IGridDetectionService
    {
        public IList<ITileLayer> GridTileLayers { get; } = new List<ITileLayer>();

        public event EventHandler GridTileLayersChanged;

        public void Found(ITileLayer grid)
        {
            GridTileLayers.Add(grid);
            GridTileLayersChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
