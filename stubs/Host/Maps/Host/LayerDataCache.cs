// Stand-in for the host program: a view of one type onto the data that the host keeps with its layers.
using System;
using System.Collections.Concurrent;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Services.Layers.DataCache;

namespace Maps.Host
{
    public class LayerDataCache<T> : ILayerDataCache<T>
    {
        private readonly ConcurrentDictionary<Guid, object> data;

        public LayerDataCache(ConcurrentDictionary<Guid, object> data)
        {
            this.data = data;
        }

        public T GetParameters(ILayer layer)
        {
            return layer != null && data.TryGetValue(layer.Guid, out var value) && value is T typed ? typed : default(T);
        }

        public T GetOrCreateParameters(ILayer layer)
        {
            return (T)data.GetOrAdd(layer.Guid, guid => Activator.CreateInstance<T>());
        }
    }
}
