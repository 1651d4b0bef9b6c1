// Replacement for the maker's autofunction library: the settings that every autofunction has.
using AutoFunctionLibrarySem.Interfaces.Types;

namespace AutoFunctionLibrarySem.Interfaces.Settings
{
    public interface IAutofunctionSettings
    {
        AutoFunctionType Type { get; }
    }
}
