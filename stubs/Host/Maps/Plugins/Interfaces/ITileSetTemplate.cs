// Stand-in for the host's plug-in SDK: a tile-set template: a tile layer to copy and the plug-in's parameters for it.
namespace Maps.Plugins.Interfaces
{
    public interface ITileSetTemplate
    {
        ITileLayer TileLayer { get; }

        object PluginParametersObject { get; }

        /// <summary>Whether the template came with the application rather than from the user.</summary>
        bool IsFactory { get; }
    }
}
