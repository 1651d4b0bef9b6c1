// Stand-in for the host's plug-in SDK: the tiles of a tile layer, row by row, and each by its column and row.
using System.Collections.Generic;

namespace Maps.Plugins.Interfaces
{
    public interface ITileGrid : IEnumerable<ITile>
    {
        ITile this[int column, int row] { get; }
    }
}
