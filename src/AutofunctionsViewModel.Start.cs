/*
 * Builds the autofunctions view model for the selected tile set. The constructor stores the
 * injected services, creates the empty collections and five commands, and then subscribes to
 * MeaSettings events, to changes of the current layer and to the event aggregator. Align and Brief
 * can run only while the microscope is connected and the MEA settings are custom. Local and Once
 * need only the connection, and the setup command has no condition. When the dialog closes, its
 * handler releases it and its settings, so the next opening starts afresh.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Maps.Licensing.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Messaging;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    /// <summary>
    /// The autofunctions of the selected tile set: its start, its commands and the closing of its dialog.
    /// </summary>
    public partial class AutofunctionsViewModel
    {
        /// <summary>
        /// A null jobTools gives the base a null microscope manager instead of throwing here.
        /// </summary>
        public AutofunctionsViewModel(ISelectionService selectionService, ILayersManagerService layersManagerService,
            ILayerDataCache<SemAcquisitionParameters> layerDataCache, ILayerLockService layerLockService, IViewerObjectsService viewerObjectsService,
            IWorkflowService workflowService, AutofunctionsManager autofunctionsManager, ISemProjectHelper semProjectHelper, JobTools jobTools,
            IEventAggregator eventAggregator, Maps.Plugins.Interfaces.Services.DialogService.IDialogService dialogService, ILicenseService licenseService,
            IDispatcherService dispatcherService)
            : base(selectionService, layersManagerService, layerDataCache, jobTools?.MicroscopeManager, dispatcherService)
        {
            this.selectionService = selectionService;
            this.layersManagerService = layersManagerService;
            this.layerDataCache = layerDataCache;
            this.layerLockService = layerLockService;
            this.viewerObjectsService = viewerObjectsService;
            this.workflowService = workflowService;
            this.autofunctionsManager = autofunctionsManager;
            this.semProjectHelper = semProjectHelper;
            this.jobTools = jobTools;
            this.eventAggregator = eventAggregator;
            this.dialogService = dialogService;
            this.licenseService = licenseService;
            tileSelectorHelper = new TileSelectorHelper(workflowService);
            modeAvailableItems = new ObservableCollection<AfModeSelectionItem>();
            ListOfAutofunctionVMs = new ObservableCollection<AutofunctionDefinitionViewModel>();

            // The columns may be toggled when their rows may: Align and Brief need the tile set's own energy levels.
            SettingSetupCommand = new MapsCommand(SettingSetupExecute, nameof(SettingSetupCommand));
            AlignAllCommand = new MapsCommand(_ => AlignAllExecute(), () => MicroscopeIsConnected && IsCustomMea, nameof(AlignAllCommand));
            BriefAllCommand = new MapsCommand(_ => BriefAllExecute(), () => MicroscopeIsConnected && IsCustomMea, nameof(BriefAllCommand));
            // Unlike Align and Brief, these two do not depend on the MEA settings, so they stay
            // available for a tile set whose settings are not custom.
            LocalAllCommand = new MapsCommand(_ => LocalAllExecute(), () => MicroscopeIsConnected, nameof(LocalAllCommand));
            OnceAllCommand = new MapsCommand(_ => OnceAllExecute(), () => MicroscopeIsConnected, nameof(OnceAllCommand));

            RegisterForEventsFrom<ISemMeaSettingsCheckable>("MeaSettings");
            selectionService.CurrentLayerChanged += SelectionService_CurrentLayerChanged;
            // Registering with the aggregator comes last, after every field and command is set, so
            // a message handled at once finds them in place.
            eventAggregator.Subscribe(this);
        }

        /// <summary>
        /// This is false while SemAcquisitionParameters is null, so Align and Brief stay disabled
        /// when there are no parameters.
        /// </summary>
        private bool IsCustomMea => SemAcquisitionParameters?.MeaSettings.IsCustom ?? false;

        /// <summary>
        /// A closed dialog is let go, so the next one is made anew: its settings are disposed, which tells each
        /// autofunction that they changed, and the reduced areas are hidden again.
        /// </summary>
        private void afDialog_Closing(object sender, CancelEventArgs e)
        {
            // The handler removes itself, so the released dialog's event keeps no reference to
            // this view model.
            afDialogViewModel.Closing -= afDialog_Closing;
            afDialogViewModel = null;
            // afSettingViewModel must still be set when the dialog closes, and every item must
            // implement IDisposable, or the cast throws.
            foreach (var item in afSettingViewModel.Autofunctions)
            {
                ((IDisposable)item).Dispose();
            }
            afSettingViewModel = null;
            SetVisibilityOfReducedAreas(false);
        }
    }
}
