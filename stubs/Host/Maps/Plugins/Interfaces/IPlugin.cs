// Stand-in for the host's plug-in SDK: the one call the host makes on a plug-in it loads.
namespace Maps.Plugins.Interfaces
{
    public interface IPlugin
    {
        void Initialize(IServiceLocator services);
    }
}
