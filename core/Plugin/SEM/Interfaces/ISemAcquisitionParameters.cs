/*
 * A tile set's acquisition parameters as this plug-in keeps them, with change notification by
 * name. They hold the beam, field width, dwell and resolution, plus energy levels, VolumeScope
 * settings and autofunctions.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Maps.Plugins.Interfaces;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;

namespace Plugin.SEM.Interfaces
{
    public interface ISemAcquisitionParameters : IAcquisitionParameters, INotifyPropertyChanged
    {
        BeamType BeamType { get; }

        Length Hfw { get; set; }

        Dwell DwellTime { get; set; }

        ScanResolution ScanResolution { get; set; }

        /// <summary>
        /// Line integration and interlacing can only be read here, while field width, dwell and
        /// resolution can also be set.
        /// </summary>
        uint LineIntegration { get; }

        uint ScanInterlacing { get; }

        bool IsSelectedForAcquisition { get; set; }

        ISemMeaSettingsCheckable MeaSettings { get; }

        Enums.JobType CurrentJobType { get; }

        Enums.VacuumMode TemplateVacuumMode { get; }

        IVsAcquisitionParameters VsAcquisitionParameters { get; }

        IEnumerable<IAutofunctionDefinition> AutofunctionsDefinitions { get; }

        ICollection<ISelectedTileList> AutofunctionSelectedTilesLists { get; }

        /// <summary>The centre of the grid's first tile on the stage, in meters.</summary>
        DoublePair Tile00Center { get; }
    }
}
