using Rendario.Common.Metadata;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// How a stage position is read: for acquiring with a beam, and whether the beam's calibrated corrections
    /// are applied to it.
    /// </summary>
    public class SemPositionParameters
    {
        private SemPositionParameters(BeamType beamType, bool applyCorrection)
        {
            BeamType = beamType;
            ApplyCorrection = applyCorrection;
        }

        public BeamType BeamType { get; }

        public bool ApplyCorrection { get; }

        public static SemPositionParameters GetAcquisitionNoCorrection(BeamType beamType)
        {
            return new SemPositionParameters(beamType, false);
        }
    }
}
