// Stand-in for the host's common library: the parameters of a job that acquires one tile layer.
using System;

namespace Maps.Common.PerseusBase
{
    public interface ITileLayerJobParameters
    {
        Guid TileLayerGuid { get; }
    }
}
