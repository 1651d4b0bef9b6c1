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

        public event System.EventHandler<ZStackPlaneChangedEventArgs> PlaneChanged;

        public event System.EventHandler<ZStackTileLayerChangedEventArgs> TileLayerChanged;

        public event System.EventHandler<ZStackValidatePlaneEventArgs> ValidatePlane;

        public ITileLayer TileLayer { get; private set; }

        public int PlaneIndex { get; private set; }

        /// <summary>The label that the plug-in gave the shown plane.</summary>
        public string PlaneText { get; private set; }

        public bool CanNavigatePlanes { get; private set; } = true;

        public void ShowTileLayer(ITileLayer tileLayer)
        {
            TileLayer = tileLayer;
            TileLayerChanged?.Invoke(this, new ZStackTileLayerChangedEventArgs(tileLayer));
            ShowPlane(0);
        }

        /// <summary>Shows the plane if the plug-ins allow it; gives whether they did.</summary>
        public bool ShowPlane(int planeIndex)
        {
            var validate = new ZStackValidatePlaneEventArgs(TileLayer, planeIndex);
            ValidatePlane?.Invoke(this, validate);
            if (!validate.IsValid)
            {
                return false;
            }
            PlaneIndex = planeIndex;
            var changed = new ZStackPlaneChangedEventArgs(TileLayer, planeIndex);
            PlaneChanged?.Invoke(this, changed);
            PlaneText = changed.PlaneText;
            return true;
        }

        public void ChangePlanesNavigationAbility(bool canNavigate)
        {
            CanNavigatePlanes = canNavigate;
        }

        public void ForcePlaneUpdate()
        {
            ShowPlane(PlaneIndex);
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
