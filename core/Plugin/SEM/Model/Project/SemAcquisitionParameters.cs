using Plugin.SEM.Interfaces;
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
    }
}
