// Stand-in for the host's plug-in SDK: the browser of z-stacks.
namespace Maps.Plugins.Interfaces.Services
{
    public interface IZStackBrowserService
    {
        void RequestOpenZStack();

        bool IsTileLayerZStack(ITileLayer tileLayer);

        IPlaneStatusProvider PlaneStatusProvider { get; }

        event System.EventHandler PlaneStatusProviderChanged;

        event System.EventHandler<ZStackPlaneChangedEventArgs> PlaneChanged;

        event System.EventHandler<ZStackTileLayerChangedEventArgs> TileLayerChanged;

        event System.EventHandler<ZStackValidatePlaneEventArgs> ValidatePlane;

        /// <summary>Whether the user may step through the planes.</summary>
        void ChangePlanesNavigationAbility(bool canNavigate);

        /// <summary>Shows the current plane again, as the plug-in may now label or allow it otherwise.</summary>
        void ForcePlaneUpdate();
    }
}
