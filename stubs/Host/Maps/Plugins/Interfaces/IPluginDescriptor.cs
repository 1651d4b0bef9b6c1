// Stand-in for the host's plug-in SDK: what the host knows of a loaded plug-in.
using System;

namespace Maps.Plugins.Interfaces
{
    public interface IPluginDescriptor
    {
        Guid PluginGuid { get; }
    }
}
