// Stand-in for the host's plug-in SDK: the range of a tile layer's grid.
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.DataTypes
{
    public class TileLayerLimits
    {
        public uint RowsMin { get; set; }

        public uint RowsMax { get; set; }

        public uint ColumnsMin { get; set; }

        public uint ColumnsMax { get; set; }

        public uint TilesMax { get; set; }

        public Length TileHfwMin { get; set; }

        public Length TileHfwMax { get; set; }
    }
}
