// Replacement for the maker's autofunction library: an autofunction that scans an image of a resolution.
namespace AutoFunctionLibrarySem.Interfaces.Settings
{
    public interface IScanningAutofunctionSettings
    {
        AutoFunctionLibrarySem.Infrastructure.Structures.ImageResolution Resolution { get; }
    }
}
