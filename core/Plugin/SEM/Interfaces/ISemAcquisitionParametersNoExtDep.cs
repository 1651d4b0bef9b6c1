using Plugin.SEM.Interfaces.Enums;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The part of a tile set's parameters that needs no outside library.
    /// </summary>
    public interface ISemAcquisitionParametersNoExtDep
    {
        JobType CurrentJobType { get; }

        /// <summary>Whether the host made the tile set rather than this plug-in's user.</summary>
        bool IsMapsTileset { get; }
    }
}
