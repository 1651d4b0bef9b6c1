using System;
using System.Collections.Generic;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// Takes an image of a tile set at some of its energy levels to illustrate them.
    /// </summary>
    public class ReadIllustrationImageJobParameters : TilesetJobParameters
    {
        public ReadIllustrationImageJobParameters(Guid tileLayerGuid)
            : base(tileLayerGuid)
        {
        }

        public bool DoPositionCorrection { get; set; }

        public bool SaveFinalImage { get; set; }

        public bool SendEnergySettings { get; set; }

        public List<int> ListOfEnergyIndexesToCreateIllustrationImages { get; } = new List<int>();
    }
}
