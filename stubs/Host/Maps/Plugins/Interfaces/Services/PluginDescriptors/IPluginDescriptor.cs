// Stand-in for the host's plug-in SDK: what the host knows of a loaded plug-in.
namespace Maps.Plugins.Interfaces.Services.PluginDescriptors
{
    public interface IPluginDescriptor
    {
    }
}
