// Replacement for the maker's autofunction library: the settings of the focus autofunctions.
namespace AutoFunctionLibrarySem.Interfaces.Settings
{
    public interface IAutoFocusSettings : ISettings
    {
    }
}
