// Stand-in for the host's plug-in SDK: the data a plug-in keeps with each layer.
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.Services.Layers.DataCache
{
    public interface ILayerDataCache<T>
    {
        /// <summary>The layer's data, or the default when it has none of this type.</summary>
        T GetParameters(ILayer layer);

        /// <summary>The layer's data, made new for it when it has none.</summary>
        T GetOrCreateParameters(ILayer layer);
    }
}
