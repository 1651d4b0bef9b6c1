// Replacement for the maker's autofunction library: how an autofunction images: beam, scan and the waits after a change.
namespace AutoFunctionLibrarySem.Interfaces.Settings
{
    public interface IAutofunctionMainSettings
    {
        int HVSetStabilizationTimeMS { get; }

        int WDSetStabilizationTimeMS { get; }

        Rendario.Common.Metadata.BeamType BeamType { get; }

        double DwellTime { get; }

        double HFW { get; }

        int LineIntegration { get; }

        int NumberOfFrames { get; }

        int ScanInterlacing { get; }

        double BeamCurrent { get; }

        double WDStep { get; }
    }
}
