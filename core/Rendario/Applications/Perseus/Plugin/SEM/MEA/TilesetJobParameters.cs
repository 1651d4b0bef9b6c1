using System;
using System.Collections.Generic;
using Maps.Common.PerseusBase.Jobs;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA
{
    /// <summary>
    /// A job on a tile set's energy levels: the tile set as the job sees it, and the autofunctions it may run.
    /// </summary>
    public abstract class TilesetJobParameters : BindableBase, IJob
    {
        protected TilesetJobParameters(Guid tileLayerGuid)
        {
            TileLayerGuid = tileLayerGuid;
        }

        public JobState JobState { get => Get<JobState>(); set => Set(value); }

        public Guid TileLayerGuid { get; }

        public Tileset Tileset { get; set; }

        public List<IAutofunctionDefinition> Autofunctions { get; set; } = new List<IAutofunctionDefinition>();
    }
}
