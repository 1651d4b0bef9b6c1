// Replacement for the maker's autofunction library: how auto contrast and brightness works.
namespace AutoFunctionLibrarySem.Interfaces.Settings
{
    public interface IAcbSettings
    {
        bool OptimizeForBrightness { get; }

        bool UseServerACB { get; }

        double HFWsToUse { get; }
    }
}
