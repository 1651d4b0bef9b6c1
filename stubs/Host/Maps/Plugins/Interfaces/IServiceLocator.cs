// Stand-in for the host's plug-in SDK: the locator through which the host hands its services to a plug-in.
namespace Maps.Plugins.Interfaces
{
    public interface IServiceLocator
    {
        T GetService<T>();
    }
}
