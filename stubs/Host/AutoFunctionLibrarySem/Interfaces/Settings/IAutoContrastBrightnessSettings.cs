// Replacement for the maker's autofunction library: the settings of auto contrast and brightness.
namespace AutoFunctionLibrarySem.Interfaces.Settings
{
    public interface IAutoContrastBrightnessSettings : ISettings
    {
    }
}
