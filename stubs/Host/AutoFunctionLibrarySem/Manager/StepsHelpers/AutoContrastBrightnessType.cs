// Replacement for the maker's autofunction library: how auto contrast and brightness reaches its result.
namespace AutoFunctionLibrarySem.Manager.StepsHelpers
{
    public enum AutoContrastBrightnessType
    {
        None,
        ACBCombined,
        ACBScanningElectronMicroscope,
        ACBDetector,
    }
}
