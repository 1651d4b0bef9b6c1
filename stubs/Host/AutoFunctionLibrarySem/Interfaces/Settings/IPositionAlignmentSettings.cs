// Replacement for the maker's autofunction library: the settings of an autofunction that aligns positions rather than optics.
namespace AutoFunctionLibrarySem.Interfaces.Settings
{
    public interface IPositionAlignmentSettings : ISettings
    {
    }
}
