/*
 * Builds the z-stack definition step from energy-related child view models. The multi-energy
 * aligning, energy levels and energy setting view models are constructed here. Some of their
 * dependencies come from the constructor, and others are resolved from the service locator. The
 * autofunction and energy setup view models arrive ready-made. IsEnabled depends only on whether a
 * tile layer is selected, and is re-notified when the base reports a TileLayer change.
 */
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.Converter;
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings;
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.Workflowable;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;
using Rendario.Applications.Perseus.Plugin.SEM.Model.Project;

using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Messaging;

using Plugin.SEM.Infrastructure;
using Plugin.SEM.Infrastructure.MultiEnergy;
using Plugin.SEM.Interface.Job;
using Plugin.SEM.Interfaces;
using Plugin.SEM.MEA.Infrastructure;
using Plugin.SEM.Model.Project;


namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class ZStackDefinitionWorkflowItemViewModel : SelectionBase
	{
        private readonly IServiceLocator serviceFactory;
		private readonly IXtuiParametersSynchronizer xtuiParameterSynchronizer;
		private readonly ISemJobEngineAdapter mapsJobEngineAdapter;
		private readonly ITileSetTemplatesService templateService;

        public EnergyLevelsViewModel EnergyLevelsViewModel { get; private set; }

        public EnergySettingViewModel EnergySettingViewModel { get; private set; }

        public AutofunctionsViewModel AutofunctionSettingViewModel { get; private set; }

        public MultiEnergyAligningViewModel MultiEnergyAligningViewModel { get; private set; }

		public EnergySetupViewModel EnergySetupViewModel { get; }

        /// <summary>
        /// There is no backing field, so a view sees a new value only after OnModelChanged raises
        /// the notification below.
        /// </summary>
        public bool IsEnabled
        {
            get { return TileLayer != null; }
        }
		
        public ZStackDefinitionWorkflowItemViewModel(IServiceLocator serviceFactory,
			JobTools jobTools,
			ISemProjectHelper semProjectHelper,
			Maps.Plugins.Services.Layers.DataCache.ILayerDataCache<SemAcquisitionParameters> layerDataCache,
			ISemSettingsService settingsService,
			IAcquisitionManager acquisitionManager,
			ISelectionService selectionService,
			ILayersManagerService layersManagerService,
			ISemTileLayerManager tileLayerManager,
			IXtuiParametersSynchronizer xtuiParameterSynchronizer,
            AutofunctionsViewModel autofunctionSettingViewModel,
			ISemJobEngineAdapter mapsJobEngineAdapter,
			ITileSetTemplatesService templateService,
			IDispatcherService dispatcherService,
			EnergySetupViewModel energySetupViewModel) :
                
                base(selectionService, layersManagerService, layerDataCache, jobTools?.MicroscopeManager,
                    dispatcherService)
        {
            this.serviceFactory = serviceFactory;
			this.xtuiParameterSynchronizer = xtuiParameterSynchronizer;
			this.mapsJobEngineAdapter = mapsJobEngineAdapter;
			this.EnergySetupViewModel = energySetupViewModel;
            this.templateService = templateService;
			
            // The layer lock and dialog services are taken from the locator rather than from
            // constructor parameters.
            var layerLockService = serviceFactory.GetService<ILayerLockService>();
            var dialogService = serviceFactory.GetService<IDialogService>();

			// The child view models get this dispatcher from the locator, while the base class
			// received the dispatcherService argument.
			var dispatcher = serviceFactory.GetService<IDispatcherService>();			
			var eventAggregator = serviceFactory.GetService<IEventAggregator>();
			
            // The energy setup view model passed here is the same instance exposed as
            // EnergySetupViewModel, so both share its state.
            MultiEnergyAligningViewModel = new MultiEnergyAligningViewModel(selectionService, layersManagerService,
                layerDataCache,jobTools, semProjectHelper, dispatcher, this.xtuiParameterSynchronizer, mapsJobEngineAdapter,
                tileLayerManager, energySetupViewModel, eventAggregator,false);

            // The job director comes from the project helper's Maps host, not from a constructor
            // parameter.
            EnergyLevelsViewModel = new EnergyLevelsViewModel(selectionService,
															layersManagerService,
															layerDataCache,
															acquisitionManager,
															jobTools,
															dialogService,
															dispatcher,
															mapsJobEngineAdapter,
															this.xtuiParameterSynchronizer,
															templateService, semProjectHelper.Maps.JobDirector);

			// This also uses the null-conditional microscope manager, as the base call does.
			EnergySettingViewModel = new EnergySettingViewModel(selectionService, layersManagerService, layerDataCache, layerLockService,
                serviceFactory, tileLayerManager,
                settingsService, templateService, jobTools?.MicroscopeManager, dispatcher, dialogService);

			
			this.AutofunctionSettingViewModel = autofunctionSettingViewModel;
        }

        /// <summary>
        /// The base handler runs first. Only a TileLayer change re-notifies IsEnabled, since that
        /// is the one value it reads.
        /// </summary>
        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);

            if (propertyName == nameof(TileLayer))
                this.OnPropertyChanged(() => this.IsEnabled);
        }
    }
}
