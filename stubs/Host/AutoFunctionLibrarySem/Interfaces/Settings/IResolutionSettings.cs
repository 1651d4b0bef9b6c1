// Replacement for the maker's autofunction library: how an autofunction that measures sharpness judges it.
namespace AutoFunctionLibrarySem.Interfaces.Settings
{
    public interface IResolutionSettings
    {
        double MaxErrorPctSize { get; }

        double MaximumMeanError { get; }

        int DetectorStabilizationTime { get; }

        double ScanRotation { get; }

        double PixelSize { get; }
    }
}
