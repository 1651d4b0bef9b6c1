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

        /// <summary>The range of the grid's origin on each stage axis.</summary>
        public Length OriginMin { get; set; }

        public Length OriginMax { get; set; }

        public Length OriginZMin { get; set; }

        public Length OriginZMax { get; set; }

        public Angle OriginRMin { get; set; }

        public Angle OriginRMax { get; set; }

        public Angle OriginTiltMin { get; set; }

        public Angle OriginTiltMax { get; set; }

        /// <summary>The range of the tiles' overlap, as fractions.</summary>
        public double OverlapMin { get; set; }

        public double OverlapMax { get; set; }
    }
}
