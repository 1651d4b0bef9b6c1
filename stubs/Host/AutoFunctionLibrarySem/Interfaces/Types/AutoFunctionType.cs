// Replacement for the maker's autofunction library: what an autofunction adjusts.
namespace AutoFunctionLibrarySem.Interfaces.Types
{
    public enum AutoFunctionType
    {
        WorkingDistance,
        ContrastBrightness,
        SourceTilt,
        LensAlignment,
        StigmatorCentering,
        Stigmator,
        PositionAlignment,
    }
}
