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
    /// Aligns one energy level of a tile set.
    /// </summary>
    public class AlignEnergyJobParameters : BindableBase, IJob
    {
        public AlignEnergyJobParameters(Guid tileLayerGuid)
        {
            TileLayerGuid = tileLayerGuid;
        }

        public JobState JobState { get => Get<JobState>(); set => Set(value); }

        public Guid TileLayerGuid { get; }

        public Tileset Tileset { get; set; }

        public List<IAutofunctionDefinition> Autofunctions { get; set; } = new List<IAutofunctionDefinition>();

        public int EnergyIndex { get; set; }
    }
}
