// Stand-in for the host's plug-in SDK: a layer of tiles in rows and columns, possibly stacked in planes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Maps.Plugins.DataTypes;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces
{
    public interface ITileLayer : ILayer, INotifyPropertyChanged
    {
        /// <summary>The plug-in whose parameters the layer carries.</summary>
        Guid PluginGuid { get; }

        string DisplayName { get; set; }

        uint Rows { get; set; }

        uint Columns { get; set; }

        Length TileHfw { get; set; }

        /// <summary>The width and the height that the grid covers.</summary>
        Length TotalHfw { get; }

        Length TotalVfw { get; }

        /// <summary>The share of a tile that overlaps its neighbour, as a fraction: 0.1 for 10 %.</summary>
        double HorizontalOverlap { get; set; }

        double VerticalOverlap { get; set; }

        int TilePixelWidth { get; }

        int TilePixelHeight { get; }

        void SetScanResolution(int width, int height);

        bool HasAcquiredTiles { get; }

        bool AllTilesAreAcquired { get; }

        bool SuspendTileUpdates { get; set; }

        void ResizeWithMask(uint columns, uint rows);

        void TryRefreshGridMask();

        ITileGrid Tiles { get; }

        int CountAcquiredTiles();

        /// <summary>The indices of the layer's focal planes.</summary>
        IList<int> PlaneInfos { get; }

        /// <summary>The number of focal planes.</summary>
        uint Planes { get; }

        /// <summary>The index of the first focal plane.</summary>
        int FirstPlaneIndex { get; }

        TimeSpan? ElapsedAcquisitionTime { get; }

        /// <summary>The layers that belong to the tile layer, such as the groups of its reduced areas.</summary>
        IEnumerable<ILayer> Layers { get; }

        Angle ScanRotation { get; set; }

        TileAcquisitionOrder TileAcquisitionOrder { get; set; }

        /// <summary>The channel (0 to 3) that the tiles are stitched by.</summary>
        int ReferenceChannelIndex { get; set; }

        /// <summary>The images that each tile has, one a detector channel.</summary>
        int NumberOfChannels { get; set; }
    }
}
