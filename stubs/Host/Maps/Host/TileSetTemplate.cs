// Stand-in for the host program: a tile-set template as the caller makes it.
using Maps.Plugins.Interfaces;

namespace Maps.Host
{
    public class TileSetTemplate : ITileSetTemplate
    {
        public TileSetTemplate(ITileLayer tileLayer, object pluginParametersObject, bool isFactory = false)
        {
            TileLayer = tileLayer;
            PluginParametersObject = pluginParametersObject;
            IsFactory = isFactory;
        }

        public ITileLayer TileLayer { get; }

        public object PluginParametersObject { get; }

        public bool IsFactory { get; }
    }
}
