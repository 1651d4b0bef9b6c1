// Stand-in for the host program: the z-stack browser, open or closed.
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Host
{
    public class ZStackBrowser : IZStackBrowserService
    {
        public bool IsOpen { get; private set; }

        public void RequestOpenZStack()
        {
            IsOpen = true;
        }

        public bool IsTileLayerZStack(ITileLayer tileLayer)
        {
            return tileLayer is TileLayer layer && layer.PlaneInfos.Count > 1;
        }
    }
}
