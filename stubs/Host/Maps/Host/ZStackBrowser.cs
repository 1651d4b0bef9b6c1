// Stand-in for the host program: the z-stack browser, open or closed.
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Host
{
    public class ZStackBrowser : IZStackBrowserService
    {
        private IPlaneStatusProvider planeStatusProvider;

        public bool IsOpen { get; private set; }

        public IPlaneStatusProvider PlaneStatusProvider
        {
            get => planeStatusProvider;
            set
            {
                planeStatusProvider = value;
                PlaneStatusProviderChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        public event System.EventHandler PlaneStatusProviderChanged;

        public event System.EventHandler PlaneChanged;

        public void ShowPlane()
        {
            PlaneChanged?.Invoke(this, System.EventArgs.Empty);
        }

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
