// Stand-in for the host's common library: static access to the host's services.
namespace Maps.Common.Services
{
    public static class MapsServices
    {
        public static Maps.Plugins.Interfaces.IServiceLocator Locator { get; set; }

        public static T GetService<T>()
        {
            return Locator.GetService<T>();
        }
    }
}
