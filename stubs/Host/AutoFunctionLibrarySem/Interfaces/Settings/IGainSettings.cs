// Replacement for the maker's autofunction library: how the detector's gain is set.
namespace AutoFunctionLibrarySem.Interfaces.Settings
{
    public interface IGainSettings
    {
        bool OptimizeGainForBrightness { get; }
    }
}
