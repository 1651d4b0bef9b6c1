// Replacement for the maker's autofunction library: the steps of a low-amplification search.
namespace AutoFunctionLibrarySem.Interfaces.Settings
{
    public interface ILowAmplificationSettings
    {
        double MinHVStep { get; }

        int MaxStepCountForHVStepSearch { get; }

        double MinLAStepLimitsFractionHV { get; }

        double MinWDStep { get; }

        double TargetWDStepSearchImageShift { get; }

        int MaxStepCountForWDStepSearch { get; }

        double WDStepSearchAllowedShiftDeviation { get; }

        bool PositiveImageShiftToFCShiftDirection { get; }

        double MinFCStepLimitsFraction { get; }

        int MaxStepCount { get; }

        double MaxError { get; }

        double OpticsClipRepeatPctChange { get; }

        int OpticsClipRepeatCount { get; }
    }
}
