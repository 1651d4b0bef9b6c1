// Stand-in for the host program: its record of the loaded plug-in.
using System;
using Maps.Plugins.Interfaces;

namespace Maps.Host
{
    public class PluginDescriptor : IPluginDescriptor
    {
        public Guid PluginGuid { get; set; }
    }
}
