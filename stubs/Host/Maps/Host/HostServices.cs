// Stand-in for the host program: keeps the services it hands to a plug-in, one instance per service type.
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces;

namespace Maps.Host
{
    public class HostServices : IServiceLocator
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public T GetService<T>()
        {
            return services.TryGetValue(typeof(T), out var service) ? (T)service : default(T);
        }
    }
}
