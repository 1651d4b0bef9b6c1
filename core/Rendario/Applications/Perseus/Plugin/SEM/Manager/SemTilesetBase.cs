using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Base of the advanced panels of the selected tile set: a TilesetBase that knows the plug-in's tile-layer
    /// manager and its limits.
    /// </summary>
    public abstract class SemTilesetBase : TilesetBase
    {
        protected SemTilesetBase(ISelectionService selectionService, ILayersManagerService layersManagerService,
            ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache, ILayerLockService layerLockService,
            IServiceLocator serviceFactory, ISemTileLayerManager tileLayerManager, ISemMicroscopeManager microscopeManager,
            IDispatcherService dispatcherService)
            : base(selectionService, layersManagerService, tileLayerDataCache, layerLockService, serviceFactory,
                tileLayerManager, microscopeManager, dispatcherService)
        {
        }

        protected SemTileLayerLimits SemTileLayerLimits => TileLayerLimits as SemTileLayerLimits;

        /// <summary>Names of the model's and the layer's changes that the panels compare with.</summary>
        protected const string CurrentJobType = nameof(CurrentJobType), ScanResolution = nameof(ScanResolution),
            TilePixelWidth = nameof(TilePixelWidth), TilePixelHeight = nameof(TilePixelHeight), TileHfw = nameof(TileHfw);
    }
}
