using System;
using System.Collections.Generic;
using System.ComponentModel;
using Maps.Common.PerseusBase.Jobs;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// Takes an image of a tile set at some of its energy levels to illustrate them.
    /// </summary>
    public class ReadIllustrationImageJobParameters : BindableBase, IJob
    {
        public ReadIllustrationImageJobParameters(Guid tileLayerGuid)
        {
            TileLayerGuid = tileLayerGuid;
        }

        public JobState JobState { get => Get<JobState>(); set => Set(value); }

        public Guid TileLayerGuid { get; }

        public Tileset Tileset { get; set; }

        public List<IAutofunctionDefinition> Autofunctions { get; set; } = new List<IAutofunctionDefinition>();

        public bool DoPositionCorrection { get; set; }

        public bool SaveFinalImage { get; set; }

        public bool SendEnergySettings { get; set; }

        public List<int> ListOfEnergyIndexesToCreateIllustrationImages { get; } = new List<int>();
    }
}
