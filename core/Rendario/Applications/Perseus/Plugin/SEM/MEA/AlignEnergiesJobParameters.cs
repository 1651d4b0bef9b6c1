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
    /// Aligns all the energy levels of a tile set.
    /// </summary>
    public class AlignEnergiesJobParameters : BindableBase, IJob
    {
        public AlignEnergiesJobParameters(AligningType aligningType, Tileset tileset)
        {
            AligningType = aligningType;
            Tileset = tileset;
        }

        public JobState JobState { get => Get<JobState>(); set => Set(value); }

        public AligningType AligningType { get; }

        public Tileset Tileset { get; }

        public List<IAutofunctionDefinition> Autofunctions { get; set; } = new List<IAutofunctionDefinition>();
    }
}
