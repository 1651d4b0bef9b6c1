// Stand-in for the host's plug-in SDK: the browser of z-stacks.
namespace Maps.Plugins.Interfaces.Services
{
    public interface IZStackBrowserService
    {
        void RequestOpenZStack();

        bool IsTileLayerZStack(ITileLayer tileLayer);

        IPlaneStatusProvider PlaneStatusProvider { get; }

        event System.EventHandler PlaneStatusProviderChanged;

        event System.EventHandler PlaneChanged;
    }
}
