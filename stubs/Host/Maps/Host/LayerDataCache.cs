// Stand-in for the host program: a view of one type onto the data that the host keeps with its layers.
using System;
using System.Collections.Concurrent;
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

        public T Get(Guid layerGuid)
        {
            return data.TryGetValue(layerGuid, out var value) && value is T typed ? typed : default(T);
        }
    }
}
