// Stand-in for the host program: its record of the loaded plug-in.
using Maps.Plugins.Interfaces.Services.PluginDescriptors;

namespace Maps.Host
{
    public class PluginDescriptor : IPluginDescriptor
    {
    }
}
