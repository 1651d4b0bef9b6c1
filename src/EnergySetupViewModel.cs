/*
 * Configures multi-energy (MEA) acquisition for the selected SEM tile layer and drives the
 * alignment status shown for it. The constructor builds three child view models and then
 * subscribes to layer, selection, job director and autofunction events. Those events rebuild the
 * list of optical-settings strategies: align on this layer, or take settings from a compatible
 * other layer. The chosen strategy is written back to the model's MeaSettings. Every relevant
 * event also re-runs a locked state machine that derives AligningState from the job director,
 * autofunction selection and acquisition progress.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using Rendario.Applications.Perseus.Plugin.SEM.Manager;
    using Rendario.Applications.Perseus.Plugin.SEM.MEA;
    using Rendario.Applications.Perseus.Plugin.SEM.MEAProcessing;
    using Rendario.Types;

    using global::Plugin.SEM.Infrastructure.Shared;
    using global::Plugin.SEM.Interfaces;
    using global::Plugin.SEM.Interfaces.Enums;
    using global::Plugin.SEM.Model.Project;

    using Maps.Common.PerseusBase.Jobs;
    using Maps.Plugins.Interfaces;
    using Maps.Plugins.Interfaces.Configuration;
    using Maps.Plugins.Interfaces.Microscope;
    using Maps.Plugins.Interfaces.Services;
    using Maps.Plugins.Interfaces.Services.DialogService;
    using Maps.Plugins.ViewModels;
    using Maps.Plugins.ViewModels.Messaging;
    using Maps.Plugins.Services.Layers.DataCache;

    /// <summary>
    /// Model-facing state comes from SelectionBase (SemAcquisitionParameters, TileLayer,
    /// MicroscopeIsConnected). This class adds strategy selection and alignment tracking on top of
    /// it.
    /// </summary>
    public class EnergySetupViewModel : SelectionBase
    {
        private readonly ISemProjectHelper semProjectHelper;

        private readonly ISelectionService selectionService;

        private readonly ITileLayerManager tileLayerManager;

        private readonly ILayersManagerService layersManagerService;

        private readonly JobTools jobTools;
        private readonly IXtuiParametersSynchronizer xtuiParameterSynchronizer;

        private readonly ISemJobEngineAdapter semJobEngine;
        private readonly ITileSetTemplatesService templateService;

        private readonly AutofunctionsViewModel autofunctionsViewModel;
        /// <summary>
        /// Strategy strings are both display text and lookup keys. A strategy for another layer is
        /// csPrefixUseOtherTileset followed by that layer's DisplayName, and it is parsed back by
        /// exact string comparison.
        /// </summary>
        private const string csAlignHere = "Aligned Here";
        private const string csPrefixUseOtherTileset = "Taken from ";
        /// <summary>
        /// Holds the displayed choice. ReadFromModel sets it directly so that reading the model
        /// does not write it back again.
        /// </summary>
        private string selectedOpticalSettingsStrategy = csAlignHere;
        private List<string> opticalSettingsStrategies = new List<string>();

        public EnergySetupViewModel(
            ISelectionService selectionService,
            ILayersManagerService layersManagerService,
            ILayerDataCache<SemAcquisitionParameters> layerDataCache,
            ILayerLockService layerLockService,
            IAcquisitionManager acquisitionManager,
            IDialogService dialogService,
            JobTools jobTools,
            ISemProjectHelper semProjectHelper,
            IServiceLocator serviceFactory,
            ISemTileLayerManager tileLayerManager,
            IDispatcherService dispatcher,
            ISemSettingsService semSettingsService,
            IXtuiParametersSynchronizer xtuiParameterSynchronizer,
            ISemJobEngineAdapter semJobEngine,
            ITileSetTemplatesService templateService,
            AutofunctionsViewModel autofunctionsViewModel,
            IEventAggregator eventAggregator)
            : base(selectionService, layersManagerService, layerDataCache, jobTools?.MicroscopeManager, dispatcher)
        {
            this.selectionService = selectionService;
            this.semProjectHelper = semProjectHelper;
            this.tileLayerManager = tileLayerManager;
            this.layersManagerService = layersManagerService;
            this.jobTools = jobTools;
            this.xtuiParameterSynchronizer = xtuiParameterSynchronizer;
            this.semJobEngine = semJobEngine;
            this.templateService = templateService;
            this.autofunctionsViewModel = autofunctionsViewModel;

            this.RegisterForEventsFrom<ISemMeaSettingsCheckable>("MeaSettings");

            // JobDirectorService must be assigned before SetSubscription(true) runs, because that
            // call subscribes to its StateChanged and reads its State.
            this.JobDirectorService = semProjectHelper.JobDirectorService;
            this.EnergySettingViewModel = new EnergySettingViewModel(
                selectionService,
                layersManagerService,
                layerDataCache,
                layerLockService,
                serviceFactory,
                tileLayerManager,
                semSettingsService,
                templateService,
                jobTools?.MicroscopeManager,
                dispatcher,
                dialogService);
            // The child receives this instance as well as the shared services.
            this.MultiEnergyAligningViewModel = new MultiEnergyAligningViewModel(
                selectionService,
                layersManagerService,
                layerDataCache,
                jobTools,
                semProjectHelper,
                dispatcher,
                xtuiParameterSynchronizer,
                semJobEngine,
                tileLayerManager,
                this,
                eventAggregator,
                true);
            this.EnergyLevelsViewModel = new EnergyLevelsViewModel(selectionService, layersManagerService, layerDataCache, acquisitionManager, jobTools, dialogService, dispatcher, semJobEngine, this.xtuiParameterSynchronizer, templateService, semProjectHelper.Maps.JobDirector);
            // Subscribing here also runs an initial UpdateAligningState, so AligningState reflects
            // the director's current state before any event arrives.
            this.SetSubscription(true);
        }

        private void SetSubscription(bool trueToSubscribe)
        {
            // Adapts the director's StateChanged signature so the state that comes with the event
            // is passed straight to UpdateAligningState.
            void UpdateAligningStateHandler(object sender, JobDirectorState e) => UpdateAligningState(e);

            if (trueToSubscribe)
            {
                this.layersManagerService.LayerAdded += this.LayersManagerService_LayersChanged;
                this.layersManagerService.LayerRemoved += this.LayersManagerService_LayersChanged;
                selectionService.CurrentLayerChanged += SelectionService_CurrentLayerChanged;
                this.JobDirectorService.StateChanged += UpdateAligningStateHandler;
                autofunctionsViewModel.PropertyChanged += AutofunctionsViewModel_PropertyChanged;
                // Without this initial call, AligningState would keep its default value until the
                // first event fired.
                UpdateAligningState();
            }
            else
            {
                layersManagerService.LayerAdded -= this.LayersManagerService_LayersChanged;
                this.layersManagerService.LayerRemoved -= this.LayersManagerService_LayersChanged;
                selectionService.CurrentLayerChanged -= SelectionService_CurrentLayerChanged;
                JobDirectorService.StateChanged -= UpdateAligningStateHandler;
                autofunctionsViewModel.PropertyChanged -= AutofunctionsViewModel_PropertyChanged;
            }
        }

        private void AutofunctionsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change in autofunction selection matters, because NoAutofunctionIsSelected
            // gates the state machine.
            if (e.PropertyName == nameof(AutofunctionsViewModel.IsAnyAutofunctionSelected))
                UpdateAligningState();
        }

        protected override void OnMicroscopeIsConnected(bool isConnected)
        {
            base.OnMicroscopeIsConnected(isConnected);
            // CanChangeAligningMode depends on MicroscopeIsConnected, so bound views must re-read
            // it when the connection changes.
            OnPropertyChanged(nameof(CanChangeAligningMode));
        }

        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);

            // nameof yields only the last identifier. For example,
            // nameof(SemAcquisitionParameters.MeaSettings.ReferencedTileLayerGuid) matches the
            // plain name "ReferencedTileLayerGuid", and nameof(TileLayer) matches "TileLayer".
            switch (propertyName)
            {
                // A new parameter set, job type, referenced layer or acquisition status can change
                // both the alignment state and the strategy list, so both are refreshed.
                case nameof(SemAcquisitionParameters):
                case nameof(SemAcquisitionParameters.CurrentJobType):
                case nameof(SemAcquisitionParameters.MeaSettings.ReferencedTileLayerGuid):
                case nameof(TileLayer.HasAcquiredTiles):
                    UpdateAligningState();
                    ReadFromModel();
                    break;
                case nameof(SemAcquisitionParameters.NumberOfEnergyLevels):
                    OnPropertyChanged(nameof(IsReferencingEnabled));
                    break;
                // These changes affect only the acquisition guards in UpdateAligningState, not the
                // strategy list.
                case nameof(TileLayer.Permissions):
                case nameof(TileLayer):
                case nameof(TileLayer.AllTilesAreAcquired):
                    UpdateAligningState();
                    break;
            }
        }

        public EnergyLevelsViewModel EnergyLevelsViewModel { get; set; }

        public EnergySettingViewModel EnergySettingViewModel { get; set; }

        public MultiEnergyAligningViewModel MultiEnergyAligningViewModel { get; set; }

        public IJobDirectorService JobDirectorService { get; }

        /// <summary>
        /// Multi-energy controls are hidden when there are no parameters and for tilesets flagged
        /// IsMapsTileset.
        /// </summary>
        public bool MultiEnergyVisibility => SemAcquisitionParameters is not null && !SemAcquisitionParameters.IsMapsTileset;

        /// <summary>
        /// The list is rebuilt before the selection is converted, so the selected string normally
        /// appears among the options the view offers.
        /// </summary>
        private void ReadFromModel()
        {
            RefreshOpticalSettingsStrategies();
            selectedOpticalSettingsStrategy = ConvertModelOtherTileLayerGuidForMeaSettingsToStrategy();
            OnPropertyChanged(nameof(SelectedOpticalSettingsStrategy));
            OnPropertyChanged(nameof(CanChangeAligningMode));
            this.OnPropertyChanged(nameof(this.MultiEnergyVisibility));
            this.OnPropertyChanged(nameof(IsEnabled));
            OnPropertyChanged(nameof(IsReferencingEnabled));
        }

        public bool IsEnabled => this.SemAcquisitionParameters is not null;

        public bool IsReferencingEnabled => false;

        /// <summary>
        /// Maps the model's referenced layer GUID to a strategy string. No parameters gives an
        /// empty string. An empty GUID gives csAlignHere. A GUID that matches a project layer named
        /// "Slice 2" gives "Taken from Slice 2". A GUID that matches no layer falls back to
        /// csAlignHere.
        /// </summary>
        private string ConvertModelOtherTileLayerGuidForMeaSettingsToStrategy()
        {
            if (SemAcquisitionParameters is null)
            {
                return "";
            }

            var referencedGuid = SemAcquisitionParameters.MeaSettings.ReferencedTileLayerGuid;
            if (referencedGuid == Guid.Empty)
            {
                return csAlignHere;
            }

            foreach (var tileLayer in semProjectHelper.GetAllTileLayers())
            {
                if (tileLayer.Guid == referencedGuid)
                {
                    return csPrefixUseOtherTileset + tileLayer.DisplayName;
                }
            }

            return csAlignHere;
        }

        /// <summary>
        /// Inverse of the conversion above. csAlignHere maps to the current layer. A prefixed name
        /// maps to the first other layer whose DisplayName matches, so duplicate names resolve to
        /// the earliest layer. Any other string returns null.
        /// </summary>
        private ITileLayer ConvertSelectedOpticalSettingsStrategyToTilelayer(string strategy)
        {
            if (strategy == csAlignHere)
            {
                return TileLayer;
            }

            foreach (var tileLayer in semProjectHelper.GetAllTileLayers())
            {
                // The current layer is skipped, so a prefixed string carrying its own name does
                // not resolve to itself.
                if (tileLayer == TileLayer)
                {
                    continue;
                }

                if (strategy == csPrefixUseOtherTileset + tileLayer.DisplayName)
                {
                    return tileLayer;
                }
            }

            return null;
        }

        public string SelectedOpticalSettingsStrategy
        {
            get => selectedOpticalSettingsStrategy;
            // The setter writes through to the model before raising the change. Assigning the same
            // string does nothing, so re-binding does not switch the MEA settings again.
            set
            {
                if (selectedOpticalSettingsStrategy != value)
                {
                    selectedOpticalSettingsStrategy = value;
                    UpdateOpticalSettingsStrategyToModel(selectedOpticalSettingsStrategy);
                    OnPropertyChanged(nameof(SelectedOpticalSettingsStrategy));
                }
            }
        }

        /// <summary>
        /// Changing the alignment mode requires parameters, a layer with no tiles acquired yet, and
        /// a connected microscope.
        /// </summary>
        public bool CanChangeAligningMode => IsEnabled && !TileLayer.HasAcquiredTiles && MicroscopeIsConnected;

        public ICollection<string> OpticalSettingsStrategies => opticalSettingsStrategies;

        /// <summary>
        /// Builds the strategy options. There are none without a current layer. Otherwise
        /// csAlignHere always comes first, followed by every other layer whose MEA settings are
        /// custom and whose vacuum mode and job type equal this layer's. For example, a sibling
        /// with custom settings but a different job type is left out.
        /// </summary>
        private List<string> CreateListOfOptionsFromConvenientTilelayers()
        {
            var list = new List<string>();
            if (TileLayer == null)
            {
                return list;
            }
            list.Add(csAlignHere);

            foreach (var tileLayer in semProjectHelper.GetAllTileLayers())
            {
                var parameters = semProjectHelper.GetTilesetParameters(tileLayer);

                if (tileLayer != TileLayer
                    && parameters.MeaSettings.IsCustom
                    && parameters.TemplateVacuumMode == SemAcquisitionParameters.TemplateVacuumMode
                    && parameters.CurrentJobType == SemAcquisitionParameters.CurrentJobType)
                {
                    list.Add(csPrefixUseOtherTileset + tileLayer.DisplayName);
                }
            }

            return list;
        }

        private void RefreshOpticalSettingsStrategies()
        {
            // A new list instance replaces the old one, and the change notification makes bound
            // views pick up the new collection.
            opticalSettingsStrategies = CreateListOfOptionsFromConvenientTilelayers();
            OnPropertyChanged(nameof(OpticalSettingsStrategies));
        }

        private void SelectionService_CurrentLayerChanged(object sender, EventArgs e)
        {
            RefreshOpticalSettingsStrategies();
        }

        private void LayersManagerService_LayersChanged(object sender, LayerEventArgs e)
        {
            RefreshOpticalSettingsStrategies();
        }

        /// <summary>
        /// Nothing is written without parameters or with the microscope disconnected. In that case
        /// the displayed selection can differ from the model until ReadFromModel resyncs it.
        /// </summary>
        private void UpdateOpticalSettingsStrategyToModel(string selectedStrategy)
        {
            if(SemAcquisitionParameters is null || !MicroscopeIsConnected)
            {
                return;
            }

            var selectedTileLayer = ConvertSelectedOpticalSettingsStrategyToTilelayer(selectedStrategy);

            // Only a layer other than the current one becomes a reference. A null result, meaning
            // the string was unknown, is treated like csAlignHere and switches the settings to
            // custom.
            if (selectedTileLayer is not null && selectedTileLayer != TileLayer)
            {
                SemAcquisitionParameters.MeaSettings.SwitchMeaSettingsToUseOtherTileLayer(selectedTileLayer.Guid);
            }
            else
            {
                SemAcquisitionParameters.MeaSettings.SwitchMeaSettingsToCustom();
            }
        }

        /// <summary>
        /// True only for a full-setup job whose layer has every tile acquired. A missing layer
        /// counts as not acquired.
        /// </summary>
        private bool TileSetAlreadyAcquired()
        { 
            return SemAcquisitionParameters?.CurrentJobType == JobType.FullSetup
                                   && (TileLayer?.AllTilesAreAcquired ?? false);
        }

        private bool NoAutofunctionIsSelected()
        {
            return !autofunctionsViewModel.IsAnyAutofunctionSelected;
        }
        
        /// <summary>
        /// Serialises UpdateAligningState so that the read of the current state and its
        /// reassignment are not interleaved between concurrent callers.
        /// </summary>
        private readonly object jobDirectorStateChangeLock = new object();

        /// <summary>
        /// Two guards come first. A fully acquired full-setup tileset, or no selected autofunction,
        /// forces a fixed state and skips the transitions. Otherwise the next state depends on the
        /// previous one and on the director. For example, ReadyToAlign goes to Aligning when an
        /// energy-alignment job starts, Aligning goes to StoppingAlignment on RequestingStop, and
        /// the state returns to ReadyToAlign once no job runs.
        /// </summary>
        private void UpdateAligningState(JobDirectorState jobDirectorState = null)
        {
            // Only the two energy-alignment job parameter types count as alignment work. Every
            // other running job leads to OtherJobIsRunning.
            bool IsAliningJob(IJob job) =>
                job is AlignEnergiesJobParameters || job is AlignEnergyJobParameters;

            lock (this.jobDirectorStateChangeLock)
            {
                if (jobDirectorState is null)
                {
                    // Event-driven calls pass the state that came with the event. Other callers
                    // read the director's current State.
                    jobDirectorState = JobDirectorService.State;
                }

                if (TileSetAlreadyAcquired())
                {
                    AligningState = AligningState.TilesetAlreadyAcquired;
                    return;
                }

                if (NoAutofunctionIsSelected())
                {
                    AligningState = AligningState.NoAutofunctionSelected;
                    return;
                }

                switch (AligningState)
                {
                    // ReadyToAlign with no running job is left unchanged.
                    case AligningState.ReadyToAlign:
                    {
                        if (jobDirectorState.AJobIsRunning)
                        {
                            if (IsAliningJob(jobDirectorState.CurrentJob))
                            {
                                AligningState = AligningState.Aligning;
                            }
                            else
                            {
                                AligningState = AligningState.OtherJobIsRunning;
                            }
                        }

                        break;
                    }

                    // While the alignment job keeps running and no stop is requested, the state
                    // stays Aligning.
                    case AligningState.Aligning:
                    {
                        if (jobDirectorState.AJobIsRunning)
                        {
                            if (!IsAliningJob(jobDirectorState.CurrentJob))
                            {
                                AligningState = AligningState.OtherJobIsRunning;
                            }
                            else if (jobDirectorState.CurrentState == JobState.RequestingStop)
                            {
                                AligningState = AligningState.StoppingAlignment;
                            }
                        }
                        else
                        {
                            AligningState = AligningState.ReadyToAlign;
                        }

                        break;
                    }

                    // Leaving a guard state re-evaluates from scratch, because the previous state
                    // says nothing about the director.
                    case AligningState.TilesetAlreadyAcquired:
                    case AligningState.NoAutofunctionSelected:
                    {
                        if (jobDirectorState.AJobIsRunning)
                        {
                            if (IsAliningJob(jobDirectorState.CurrentJob))
                            {
                                AligningState = AligningState.Aligning;
                            }
                            else
                            {
                                AligningState = AligningState.OtherJobIsRunning;
                            }
                        }
                        else
                        {
                            AligningState = AligningState.ReadyToAlign;
                        }

                        break;
                    }

                    // A different non-alignment job replacing the running one keeps
                    // OtherJobIsRunning.
                    case AligningState.OtherJobIsRunning:
                    {
                        if (jobDirectorState.AJobIsRunning)
                        {
                            if (IsAliningJob(jobDirectorState.CurrentJob))
                            {
                                AligningState = AligningState.Aligning;
                            }
                        }
                        else
                        {
                            AligningState = AligningState.ReadyToAlign;
                        }

                        break;
                    }

                    // Once stopping, a still-running alignment job keeps StoppingAlignment rather
                    // than going back to Aligning. The state moves on only when the job ends or
                    // another job takes over.
                    case AligningState.StoppingAlignment:
                    {
                        if (jobDirectorState.AJobIsRunning)
                        {
                            if (!IsAliningJob(jobDirectorState.CurrentJob))
                            {
                                AligningState = AligningState.OtherJobIsRunning;
                            }
                        }
                        else
                        {
                            AligningState = AligningState.ReadyToAlign;
                        }

                        break;
                    }
                }
            }
        }

        private AligningState aligningState;

        /// <summary>
        /// Notifications are raised only on an actual change, so repeated evaluations that reach
        /// the same state do not refresh bound views.
        /// </summary>
        public AligningState AligningState
        {
            get => aligningState;

            set
            {
                if (value != aligningState)
                {
                    aligningState = value;
                    OnPropertyChanged(nameof(AligningState));
                }
            }
        }
    }
}
