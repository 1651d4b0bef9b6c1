using Plugin.SEM.Interfaces;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;

namespace Plugin.SEM.Model.Project
{
    public class SemAcquisitionParameters : ISemAcquisitionParameters
    {
        public SemAcquisitionParameters(BeamType beamType)
        {
            BeamType = beamType;
        }

        public BeamType BeamType { get; }

        public Length Hfw { get; set; } = new Length(100, LinearUnit.Micrometers);

        public Dwell DwellTime { get; set; } = new Dwell(1, TimeUnit.MicroSeconds);

        public ScanResolution ScanResolution { get; set; } = new ScanResolution(768, 512);

        public ISemMeaSettingsCheckable MeaSettings { get; } = new SemMeaSettings();
    }
}
