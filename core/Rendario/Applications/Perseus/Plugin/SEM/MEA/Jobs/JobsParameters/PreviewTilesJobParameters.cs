using System;
using System.Collections.ObjectModel;
using Maps.Common.PerseusBase.Jobs;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.DataStructures;
using Plugin.SEM.Model.Project;
using Rendario.Common.Metadata;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs.JobsParameters
{
    /// <summary>
    /// Preview images of some tiles of a tile layer, taken with the preview settings at the tiles' centres.
    /// </summary>
    public class PreviewTilesJobParameters : BindableBase, IJob
    {
        public PreviewTilesJobParameters(Guid tileLayerGuid)
        {
            TileLayerGuid = tileLayerGuid;
        }

        public JobState JobState { get => Get<JobState>(); set => Set(value); }

        public Guid TileLayerGuid { get; }

        public SemAcquisitionParameters PreviewSettings { get; set; }

        public Quad Quad { get; set; }

        /// <summary>The optics to set first, or null for the microscope's own.</summary>
        public AbsoluteOpticalSettings OpticalSettings { get; set; }

        public ReadOnlyCollection<Tile> Tiles { get; set; }

        public BeamType BeamType { get; set; }

        /// <summary>The slice that the previews belong to.</summary>
        public int CutIndex { get; set; }

        /// <summary>In degrees.</summary>
        public double ScanRotation { get; set; }

        /// <summary>Further settings of the acquisition, or null for none.</summary>
        public object OtherSettings { get; set; }

        /// <summary>Whether the microscope's field width and stage go back to where they were after the previews.</summary>
        public bool ReturnToOriginalSettings { get; set; }

        /// <summary>The energy level to take the previews at, or null for the microscope's.</summary>
        public ISemMeaEnergyLevel EnergyLevel { get; set; }

        public int EnergyIndex { get; set; }
    }
}
