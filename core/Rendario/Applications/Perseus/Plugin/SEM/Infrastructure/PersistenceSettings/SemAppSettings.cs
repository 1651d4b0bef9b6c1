using System.Collections.Generic;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Common.Metadata;

namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings
{
    public class SemAppSettings : ISemAppSettingsNoExtDep
    {
        public InstrumentSettings Instrument { get; } = new InstrumentSettings();

        public StabilizationSettings Stabilization { get; } = new StabilizationSettings();

        public bool PreferScanRotationForCreate { get; set; }

        /// <summary>
        /// How a snapshot or preview is taken with each beam.
        /// </summary>
        public List<ISemAcquisitionParameters> PreviewSettings { get; } = new List<ISemAcquisitionParameters>
        {
            new SemAcquisitionParameters(BeamType.Electron),
            new SemAcquisitionParameters(BeamType.Ion),
        };
    }
}
