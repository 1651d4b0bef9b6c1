// Replacement for the maker's autofunction library: an autofunction's settings.
using AutoFunctionLibrarySem.Interfaces.Types;

namespace AutoFunctionLibrarySem.Interfaces.Settings
{
    public interface ISettings
    {
        AutoFunctionType Type { get; }
    }
}
