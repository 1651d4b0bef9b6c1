// Replacement for the maker's autofunction library: how the focus of a tile set is found.
namespace AutoFunctionLibrarySem.Interfaces.Types
{
    public enum FocusStrategy
    {
        Locked,
        AutoFunctionWd,
        Interpolated,
    }
}
