/*
 * Groups the view models of the basic tileset properties panel behind one object. The dwell-time
 * and dimensions view models are taken from the injected TileSetEditViewModel rather than injected
 * themselves, so this panel and the edit view model share the same instances. The advanced
 * settings view model is injected directly, and the base class receives the services.
 */
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSet;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSetProperties;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Workflow
{
    public class BasicTilesetPropertiesViewModel : SelectionBase
    {
        public TileSetEditViewModel TileSetEditViewModel { get; }
        public TileSetDwellTimeViewModel TileSetDwellTimeViewModel { get; }
        public TileSetDimensionsViewModel TileSetDimensionsViewModel { get; }
        public TileSetAdvancedCommonAcquisitionSettingsViewModel
            TileSetAdvancedCommonAcquisitionSettingsViewModel { get; }

        public BasicTilesetPropertiesViewModel(ISelectionService selectionService,
            ILayersManagerService layersManagerService, ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache,
            ISemMicroscopeManager microscopeManager, IDispatcherService dispatcherService,
            TileSetEditViewModel tileSetEditViewModel,
            TileSetAdvancedCommonAcquisitionSettingsViewModel tileSetAdvancedCommonAcquisitionSettingsViewModel)
            : base(selectionService, layersManagerService, tileLayerDataCache, microscopeManager, dispatcherService)
        {
            TileSetEditViewModel = tileSetEditViewModel;
            // These are read once at construction, so a later replacement inside
            // TileSetEditViewModel would not be seen here.
            TileSetDwellTimeViewModel = tileSetEditViewModel.TileSetDwellTimeViewModel;
            TileSetDimensionsViewModel = tileSetEditViewModel.TileSetDimensionsViewModel;
            TileSetAdvancedCommonAcquisitionSettingsViewModel = tileSetAdvancedCommonAcquisitionSettingsViewModel;
        }
    }
}
