using AutoFunctionLibrarySem.Interfaces.Settings;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// An autofunction of a tile set and when it runs: once, briefly at the start, or locally on its tiles.
    /// </summary>
    public interface IAutofunctionDefinition
    {
        ISettings Settings { get; }

        bool OnceSelected { get; set; }

        bool BriefSelected { get; set; }

        bool LocalSelected { get; set; }
    }
}
