// Replacement for the maker's autofunction library: how contrast is maximised.
namespace AutoFunctionLibrarySem.Interfaces.Settings
{
    public interface IContrastMaximizationSettings
    {
        int ContrastMaximizationMaxRoughIterations { get; }

        int ContrastMaximizationMaxExactIterations { get; }

        double ContrastMaximizationBlackLevel { get; }

        double ContrastMaximizationWhiteLevel { get; }
    }
}
