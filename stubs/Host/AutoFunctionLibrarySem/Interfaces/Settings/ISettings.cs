// Replacement for the maker's autofunction library: an autofunction's settings.
using AutoFunctionLibrarySem.Interfaces.Types;

namespace AutoFunctionLibrarySem.Interfaces.Settings
{
    public interface ISettings
    {
        AutoFunctionType Type { get; }

        /// <summary>The size, in pixels, of the image that the autofunction takes.</summary>
        int Width { get; }

        int Height { get; }

        /// <summary>Takes the other settings' values where it has the same settings.</summary>
        void CopyFrom(ISettings other);
    }
}
