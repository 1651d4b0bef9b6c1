/*
 * Groups the advanced tile set settings panels. The constructor builds six child view models from
 * one shared set of services and exposes each through a property so a view can bind to it. The
 * children take differing subsets of the services in differing orders, so each call must follow
 * its own constructor's parameter list.
 */
using Rendario.Applications.Common;
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.Interfaces;
using Rendario.Applications.Perseus.Plugin.SEM.Model.Project;
using Maps.Licensing.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Maps.Plugins.Services;
using Maps.Plugins.Services.Layers.DataCache;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSetProperties
{
    public class AdvancedAcquisitionSettingsViewModel : NotifyPropertyChanged
    {
        public AdvancedAcquisitionSettingsViewModel(ISelectionService selectionService, ILayersManagerService layersManagerService,
            ISemMicroscopeManager semMicroscopeManager, ISemTileLayerManager semTileLayerManager,
            ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache, IServiceLocator serviceFactory,
            ILayerLockService layerLockService, ISemSettingsService semAppSettingsService, ILicenseService licenseService,
            IDispatcherService dispatcherService, ISemProjectHelper projectHelper)
        {
            // The order is microscope manager, data cache, tile layer manager, locator, lock
            // service, dispatcher. The XT location, VS acquisition and XT acquisition children use
            // the same eight services in this same order.
            TileSetAdvancedCommonAcquisitionSettingsViewModel = new TileSetAdvancedCommonAcquisitionSettingsViewModel(
                selectionService,
                layersManagerService,
                semMicroscopeManager,
                tileLayerDataCache,
                semTileLayerManager,
                serviceFactory,
                layerLockService,
                dispatcherService
                );
            // Unlike its siblings, this child takes the microscope manager after the lock service.
            // It is also the only child that receives projectHelper.
            TileSetAdvancedCommonLocationSettingsViewModel = new TileSetAdvancedCommonLocationSettingsViewModel(
                selectionService,
                layersManagerService,
                tileLayerDataCache,
                semTileLayerManager,
                serviceFactory,
                layerLockService,
                semMicroscopeManager,
                dispatcherService,
                projectHelper
                );
            // Only this child receives the settings service, inserted between the microscope
            // manager and the data cache.
            TileSetAdvancedAcquisitionSettingsViewModel = new TileSetAdvancedAcquisitionSettingsViewModel(
                selectionService,
                layersManagerService,
                semMicroscopeManager,
                semAppSettingsService,
                tileLayerDataCache,
                semTileLayerManager,
                serviceFactory,
                layerLockService,
                dispatcherService
                );
            TileSetAdvancedXTLocationSettingsViewModel = new TileSetAdvancedXtLocationSettingsViewModel(
                selectionService,
                layersManagerService,
                semMicroscopeManager,
                tileLayerDataCache,
                semTileLayerManager,
                serviceFactory,
                layerLockService,
                dispatcherService
                );
            TileSetAdvancedVSAcquisitionSettingsViewModel = new TileSetAdvancedVsAcquisitionSettingsViewModel(
                selectionService,
                layersManagerService,
                semMicroscopeManager,
                tileLayerDataCache,
                semTileLayerManager,
                serviceFactory,
                layerLockService,
                dispatcherService
                );
            TileSetAdvancedXTAcquisitionSettingsViewModel = new TileSetAdvancedXtAcquisitionSettingsViewModel(
                selectionService,
                layersManagerService,
                semMicroscopeManager,
                tileLayerDataCache,
                semTileLayerManager,
                serviceFactory,
                layerLockService,
                dispatcherService
                );
        }

        /// <summary>
        /// These six are assigned only in the constructor and raise no change notification, so a
        /// binding reads each of them once.
        /// </summary>
        public TileSetAdvancedCommonAcquisitionSettingsViewModel TileSetAdvancedCommonAcquisitionSettingsViewModel { get; private set; }
        public TileSetAdvancedCommonLocationSettingsViewModel TileSetAdvancedCommonLocationSettingsViewModel { get; private set; }
        public TileSetAdvancedAcquisitionSettingsViewModel TileSetAdvancedAcquisitionSettingsViewModel { get; private set; }
        public TileSetAdvancedVsAcquisitionSettingsViewModel TileSetAdvancedVSAcquisitionSettingsViewModel { get; private set; }
        public TileSetAdvancedXtAcquisitionSettingsViewModel TileSetAdvancedXTAcquisitionSettingsViewModel { get; private set; }
        public TileSetAdvancedXtLocationSettingsViewModel TileSetAdvancedXTLocationSettingsViewModel { get; private set; }
        /// <summary>
        /// Unlike the other properties, this one has a public setter and is not set by the
        /// constructor, so it stays null until something assigns it.
        /// </summary>
        public QuadSettingsViewModel QuadSettingsViewModel { get; set; }
    }
}
