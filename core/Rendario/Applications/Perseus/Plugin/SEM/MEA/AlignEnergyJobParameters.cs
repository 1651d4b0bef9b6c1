using System;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// Aligns one energy level of a tile set.
    /// </summary>
    public class AlignEnergyJobParameters : TilesetJobParameters
    {
        public AlignEnergyJobParameters(Guid tileLayerGuid)
            : base(tileLayerGuid)
        {
        }

        public int EnergyIndex { get; set; }
    }
}
